/*
 * Keeps the shared variable table in step with outside programs over two named pipes. Clients of
 * the output pipe receive name,value lines: every visible variable on connecting, then each later
 * change made with sendOut. Lines read from the input pipe set variables without being echoed
 * back. Each pipe keeps one server instance waiting; when a client connects, the next instance is
 * opened, and only the most recently connected output client is written to. Callers start the
 * pipes with startOutputPipe and startInputPipe and finish with closeAllStreams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.IO.Pipes;

using System.Security.Principal;
using System.Security.AccessControl;

namespace WelveLio
{
    public class VariableStreamManager
    {
        /// <summary>
        /// The same dictionary object the constructor receives, so changes made here are seen by
        /// its owner.
        /// </summary>
        public Dictionary<string, Variable> variables;
        /// <summary>
        /// Server instances keyed 0, 1, 2 and so on in creation order; the highest key is the one
        /// waiting for a client.
        /// </summary>
        private Dictionary<int, NamedPipeServerStream> outputStreams;
        private Dictionary<int, NamedPipeServerStream> inputStreams;
        /// <summary>
        /// Static, so all instances of this class share one lock around variable updates.
        /// </summary>
        private static object locker = new object();

        private StreamWriter outputStreamWriter;
        private Thread lastSending;

        public string inStream;
        public string outStream;

        private int currentOutputIndex = -1;
        private int currentInputIndex = -1;

        private char[] delim = new char[1];

        public bool sending;
        public bool watching = true;

        public VariableStreamManager(ref Dictionary<string, Variable> vars, string inStream, string outStream)
        {
            delim[0] = ',';
            variables = vars;
            this.inStream = inStream;
            this.outStream = outStream;
            outputStreams = new Dictionary<int, NamedPipeServerStream>();
            inputStreams = new Dictionary<int, NamedPipeServerStream>();
        }

        public void setVariable(string name, string value, bool sendOut)
        {
            Profile.debug("Setting SetVariable");
            lock(locker)
            {
                Profile.debug("Locking SetVariable");
                // sending is set once an output client has connected; before that, nothing is
                // queued, so changes are not sent.
                if(sendOut && sending)
                {
                    // Only a change the Variable accepted is sent, so a final variable is neither
                    // changed nor sent.
                    if(setVariable(name, value))
                        sendDataToOutputPipe(name + "," + value);
                }
                else
                {
                    if(sending)
                        Profile.log("Setting value from Data Interface: " + name + " = " + value );
                    setVariable(name, value);
                }
                Profile.debug("Unlocking SetVariable");
            }
        }

        public bool setVariable(string name, string value)
        {
            if(!variables.ContainsKey(name))
            {
                variables[name] = new Variable();
                variables[name].set("name", name);
            }
            if(!variables[name].isFinal())
            {
                variables[name].set("value", value);
                return true;
            }
            return false;
        }
        
        public bool setVariableType(string name, string type)
        {
            if(!variables.ContainsKey(name))
            {
                variables[name] = new Variable();
                variables[name].set("name", name);
            }
            if(!variables[name].isFinal())
            {
                variables[name].set("type", type);
                return true;
            }
            return false;
        }

        public void sendVariable(string name)
        {
            if(sending)
                sendDataToOutputPipe(name + "," + variables[name].get("value"));
        }

        public void sendAllVariables()
        {
            // setVariable adds variables under the same lock.
            lock(locker)
            foreach(string variable in variables.Keys)
                if(variables[variable].isVisible())
                    sendVariable(variable);
        }

        public void startOutputPipe()
        {
            ThreadStart ts = () => 
            {
                try
                {
                    // The instance waited on is the one added just before this thread was started,
                    // which is why the add comes before Start below.
                    outputStreams[outputStreams.Count - 1].WaitForConnection();
                    currentOutputIndex++;
                    sending = true;
                    sendAllVariables();
                    // Opens the next instance for another client. Earlier clients stay open but
                    // are no longer written to, since writes go to currentOutputIndex.
                    startOutputPipe();
                }
                catch(Exception e)
                {
                    Console.WriteLine("startOutputPipe: " + e.Message);
                }
            };
            Thread connect = new Thread(ts);
            connect.IsBackground = true;
            connect.Name = "Output Pipe Connection";

            // The pipe name may be shared by up to 100 server instances, so each new connection
            // can get its own instance.
            outputStreams[outputStreams.Count] = new NamedPipeServerStream(outStream, PipeDirection.Out, 100);                       
            connect.Start();
        }
        
        public void startInputPipe()
        {
            ThreadStart ts = () => 
            {
                try
                {
                    inputStreams[inputStreams.Count - 1].WaitForConnection();
                    currentInputIndex++;
                    // This returns at once after starting a reader thread, so the next instance is
                    // opened while this client is still being read.
                    monitorInputPipe();
                    startInputPipe();
                }
                catch(Exception e)
                {
                    Console.WriteLine("startInputPipe: " + e.Message);
                }
            };
            Thread connect = new Thread(ts);
            connect.IsBackground = true;
            connect.Name = "Input Pipe Connection";
			
            inputStreams[inputStreams.Count] = new NamedPipeServerStream(inStream, PipeDirection.In, 100);
            connect.Start();
        }
        
        public void sendDataToOutputPipe(string data)
        {
            Thread previous = null;
            Thread sender = new Thread(delegate()
            { 
                try
                {
                    // One line at a time, in the order sent: the sending threads share the one
                    // writer, and each waits for the one before it.
                    if(previous != null)
                        previous.Join();
                    previous = null;
                    lock(outputStreams)
                    if(outputStreams.ContainsKey(currentOutputIndex) && outputStreams[currentOutputIndex] != null && outputStreams[currentOutputIndex].IsConnected)
                    {
                        // A new writer with AutoFlush pushes each line through at once; with no
                        // connected client, the line is dropped.
                        outputStreamWriter = new StreamWriter(outputStreams[currentOutputIndex]);
                        outputStreamWriter.AutoFlush = true;
                        outputStreamWriter.WriteLine(data);
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("sendDataToOutputPipe: " + e.Message);
                }
            });

            sender.IsBackground = true;
            sender.Name = "Send Data To Output Pipe";
            // Swapping in this thread as lastSending before Start gives it the earlier sender to
            // wait for, so lines leave in call order.
            previous = Interlocked.Exchange(ref lastSending, sender);
            sender.Start();
        }
        
        public void monitorInputPipe()
        {
            // Copied before the thread starts, so a later connection that changes
            // currentInputIndex does not switch this reader to another stream.
            int current = currentInputIndex;
            Thread monitor = new Thread(delegate()
            { 
                try
                {
                    using (StreamReader sr = new StreamReader(inputStreams[current]))
                    {
                        string text;
                        while ((text = sr.ReadLine()) != null)
                        {
                            // While watching is false, lines are still read but are discarded.
                            if(watching)
                            {
                                // Splits at the first comma only: speed,10,20 sets speed to 10,20,
                                // and a line without a comma is skipped.
                                string[] pieces = text.Split(delim, 2);
                                if(pieces.Length == 2)
                                    setVariable(pieces[0], pieces[1], false);
                            }
                        }
                    }
                }
                catch(Exception e)
                {
                    Console.WriteLine("sendDataToOutputPipe: " + e.Message);
                }
            });

            monitor.IsBackground = true;
            monitor.Name = "Monitor Input Pipe";
            monitor.Start();
        }

        public void closeAllStreams()
        {
            foreach(int index in outputStreams.Keys)
            {
                if(outputStreams[index].IsConnected)
                    outputStreams[index].Disconnect();
                outputStreams[index].Dispose();
            }
            foreach(int index in inputStreams.Keys)
                inputStreams[index].Dispose();
        }
    }
}
