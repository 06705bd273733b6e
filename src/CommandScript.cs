/*
 * Turns a command-script XML element into an ordered array of Command objects, one per child
 * element, and runs them in that order. buildFromXmlNode must be called before run or info, since
 * both read the commands array it fills. run passes each command's logging setting through the
 * shared Profile.logging flag. It stops at the first failed command, or once the current script
 * reports Broke.
 */
using System;
using System.Xml;
using ComScript;

namespace WelveLio
{
    /** This is the object representation of the users ComScript commands. It iterates
        through the commands and executes them in the order they are defined by the user's
        profile.
     */
    public class CommandScript
    {
        private bool broke;
        public bool Broke{ get{ return broke;} set{ broke = value;} }

        public Command[] commands;
        public bool verbose = true;
        public string name = string.Empty;

        public CommandScript()
        {
        }

        /** Builds all of the commands references within the command script elements in the 
         * configuration file. 
         * @param XmlNode a handle to the node within the configuration file
         */
        public bool buildFromXmlNode(XmlNode XmlNode)
        {
            if(XmlNode.Attributes.GetNamedItem("name") != null){
                name = XmlNode.Attributes.GetNamedItem("name").Value;
                Profile.debug("Building command script '" + name + "'");
            }
            else{
                Profile.debug("Building command script");
            }

            commands = new Command[XmlNode.ChildNodes.Count];

            // Create the actual objects for these methods
            for(int i = 0; i < XmlNode.ChildNodes.Count; i++)
            {
                Profile.debug("Building command '" + XmlNode.ChildNodes[i].Name + "'");

                // Store each in it's appropriate slot
                string name = XmlNode.ChildNodes[i].Name;
                if(name.ToLower() == "device")
                    name = "adddevice";
                string typeName = "WelveLio." + name;
                // The lookup ignores case and throws nothing when the class is missing. So a
                // sendfile element finds WelveLio.SendFile, and an unknown name yields null, which
                // is handled just below.
                Type classType = Type.GetType(typeName, false, true);
                if(classType == null)
                    throw new Exception("The command named \"" + XmlNode.ChildNodes[i].Name + "\" is not a recognized ComScript command.");
                commands[i] = (Command)Activator.CreateInstance(classType);
                // beforeParse always runs on the fresh instance before that instance's own
                // buildFromXmlNode reads the element's attributes.
                commands[i].beforeParse(XmlNode.ChildNodes[i]);
                commands[i].buildFromXmlNode(XmlNode.ChildNodes[i]);


                Profile.debug("Finished building command '" + XmlNode.ChildNodes[i].Name + "'");
            }

            Profile.debug("Finished building command script");

            return true;
        }
        public void info()
        {
            for(int i = 0; i < commands.Length; i++)
                Console.WriteLine( commands[i].GetType().Name );
        }

        public bool run()
        {
            bool success = true;
            bool catchErrors = false;
            bool logging = Profile.logging;
            // The loop ends after the first command whose process returns false, or after a
            // command that leaves Profile.currentScript Broke; the remaining commands are skipped.
            for(int i = 0; i < commands.Length && success && !catchErrors; i++)
            {
                // Each command's logging flag replaces the global one only while that command
                // runs; the saved value is restored after each command, so later code sees the
                // original.
                Profile.logging = commands[i].logging;
                success = commands[i].process();
                if(Profile.currentScript != null)
                    catchErrors = Profile.currentScript.Broke;
                Profile.logging = logging;
            }
            if(verbose)
            {
                // A run during which Profile.killed is set is logged as successful even when
                // success is false; the returned value is not changed by this.
                if(success || Profile.killed)
                    Profile.log("Command Script executed successfully");
                else
                    Profile.log("Command Script executed unsuccessfully");
            }
            return success;
        }
    }
}
