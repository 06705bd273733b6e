#!/usr/bin/python3
# Stand-in for WinSCP's console program (WinSCP.com), a Windows program that can't be had here.
# It reads the batch commands that WinSCP.cs writes on standard input and hands the work to
# OpenSSH's tools: ssh-keyscan for the server's host key, sshpass with sftp for put.
#   open USER:PASS@HOST[:PORT] [-hostkey="KEY"]   USER and PASS URL-encoded; without -hostkey:
#                                                  print the server's host key and stop, as batch
#                                                  abort does on an unknown key; with it: refuse a
#                                                  key that is not the server's
#   put SRC DST                                    upload SRC to DST; "quoted" paths may hold
#                                                  spaces ("" for a quote)
#   option ..., exit                               nothing to do
# Exits non-zero on the first failure, as "option batch abort" does.
import os, re, subprocess, sys, tempfile, urllib.parse


def fail(message):
    print("Error: " + message, flush=True)
    sys.exit(1)


def server_key(host, port):
    # The key that an SSH client prefers, of those the server has.
    scan = subprocess.run(["ssh-keyscan", "-p", port, host], capture_output=True, text=True)
    keys = dict(line.split()[1:] for line in scan.stdout.splitlines() if len(line.split()) == 3)
    for kind in ("ssh-ed25519", "ecdsa-sha2-nistp256", "ecdsa-sha2-nistp384", "ecdsa-sha2-nistp521", "ssh-rsa"):
        if kind in keys:
            return kind + " " + keys[kind]
    fail("could not read the host key of " + host)


session = None
for command in sys.stdin:
    command = command.strip()
    if command.startswith("open "):
        match = re.match(r'open ([^:@\s]*):([^:@\s]*)@([^@\s]+)(?: -hostkey="(.*)")?$', command)
        if not match:
            fail("bad open command")
        user, password, host, hostkey = match.groups()
        user, password = urllib.parse.unquote(user), urllib.parse.unquote(password)
        host, _, port = host.partition(":")
        port = port or "22"
        key = server_key(host, port)
        if hostkey is None:
            print("The server's host key was not found in the cache.", flush=True)
            print(key, flush=True)
            fail("host key not verified")
        if hostkey.strip() != key:
            fail("host key does not match the server's")
        known = tempfile.NamedTemporaryFile("w", delete=False)
        known.write("[%s]:%s %s\n" % (host, port, key))
        known.close()
        session = (user, password, host, port, known.name)
    elif command.startswith("put "):
        if session is None:
            fail("not connected")
        user, password, host, port, known = session
        paths = [quoted.replace('""', '"') if quoted else plain
                 for quoted, plain in re.findall(r'"((?:[^"]|"")*)"|(\S+)', command[4:])]
        if len(paths) != 2:
            fail("put takes a source and a destination")
        source, destination = paths
        upload = subprocess.run(
            ["sshpass", "-p", password, "sftp", "-q", "-P", port, "-o", "BatchMode=no",
             "-o", "UserKnownHostsFile=" + known, "-o", "StrictHostKeyChecking=yes",
             "-o", "PubkeyAuthentication=no", "-b", "-", "%s@%s" % (user, host)],
            input='put "%s" "%s"\n' % (source, destination), capture_output=True, text=True)
        if upload.returncode != 0:
            fail("upload failed: " + upload.stderr.strip())
        print("%s | uploaded" % source, flush=True)
    elif command == "exit":
        break
sys.exit(0)
