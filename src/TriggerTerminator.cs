/*
 * Collects serial data into one message that starts after a trigger string and ends at a
 * terminator string, a timed window, or both, then stores it in a variable. configure reads the
 * settings and resets state; start launches two background threads when a terminator or time
 * window is set; process is fed each incoming chunk; waitForCompletion joins the threads;
 * onSuccess copies collectedData into the variable. The threads share the found, collecting,
 * timeElapsed and kill flags with process: the timer thread waits for collecting, sleeps through
 * the window, then sets timeElapsed, and process looks for the terminator only after that. destroy
 * sets kill so both loops can end.
 */
using System;
using System.Threading;

namespace WelveLio
{
    /// <summary>
    /// TriggerTerminator saves incoming serial data starting
    /// after a triggering string is found and stops when a
    /// terminator string is found.
    /// </summary>
    public class TriggerTerminator : CollectionBehavior
    {
        private bool found;
        private string dataStream="";
        private string tail="";
        private Thread collectionTimer;
        private int milliseconds;
        /// <summary>
        /// Starts true when no time window is set, so the terminator check is not held back.
        /// </summary>
        private bool timeElapsed;
        private bool collecting;
        private bool keepTrigger;
        private bool keepTerminator;
        private string var;
        private string trigger;
        private string terminator;
        private Thread wait;
        private bool kill;

        public TriggerTerminator()
        {
        }

        public override void configure(Device d)
        {
            baseConfigure(d);
            // TryParse leaves the flag false when the setting is missing or not a boolean.
            bool.TryParse(get("keeptrigger"), out keepTrigger);
            bool.TryParse(get("keepterminator"), out keepTerminator);
            trigger = Profile.prepare(get("trigger"));
            terminator = Profile.prepare(get("terminator"));
            // A value of 0 or less means no timed window.
            milliseconds = Profile.prepareInt(get("ms"));
            var = Profile.prepare(get("var"));


            dataStream = "";
            tail = "";

            if (milliseconds <= 0)
            {
                timeElapsed = true;
            }
            else
            {
                timeElapsed = false;
            }

            // With no trigger, collection is live from the first chunk.
            if (trigger == "")
            {
                collecting = true;
            }
            else
            {
                collecting = false;
            }

            found = false;
            complete = false;
        }

        public override void start()
        {
            // With neither a terminator nor a time window this call creates no threads.
            if (terminator != "" || milliseconds > 0)
            {
                wait = new Thread(delegate()
                {
                    // Ends only once found and timeElapsed are both true or kill is set, so
                    // joining it in waitForCompletion waits for the collection to finish.
                    while ((!found || !timeElapsed) && !kill)
                    {
                        Thread.Sleep(sleepTime);
                    }
                });

                collectionTimer = new Thread(delegate()
                {
                    try
                    {
                        Profile.debug("Collection Timer Started");

                        while (!collecting && !kill)
                        {
                            Thread.Sleep(sleepTime);
                        }
                        if (milliseconds > 0 && !kill)
                        {
                            Profile.log("Collecting for " + milliseconds + " milliseconds");
                            Thread.Sleep(milliseconds);
                        }
                        timeElapsed = true;
                    }
                    catch (Exception e)
                    {
                        Profile.log("CollectionTimer ERROR: " + e.Message);
                    }
                });

                // kill is cleared before either thread starts, so a destroy from an earlier run
                // does not end the new loops at once.
                kill = false;
                wait.IsBackground = true;
                wait.Name = "Wait";
                wait.Start();

                collectionTimer.IsBackground = true;
                collectionTimer.Name = "Collection Timer";
                collectionTimer.Start();
            }
        }

        public override void waitForCompletion()
        {
            Profile.debug("Waiting for completion");
            // The timer thread is joined before the wait thread; if the wait thread has already
            // ended, neither join happens.
            if ((wait != null) && wait.IsAlive)
            {
                if (collectionTimer != null)
                {
                    collectionTimer.Join();
                }
                wait.Join();
            }
        }

        public override void destroy()
        {
            kill = true;
        }

        public override void process(string msg)
        {
            Profile.debug("PROCESSING DATA =" + dataStream + "+");
            log(msg);
            dataStream += msg;

            if (found == false)
            {
                if (!collecting)
                {
                    // No trigger but a timer counts as the trigger being found; otherwise
                    // checkTrigger both tests for the trigger and trims dataStream.
                    if ((trigger == "" && milliseconds > 0) || checkTrigger())
                    {
                        // trigger found.

                        msg = dataStream;
                        Profile.log("Collection Started");
                        collecting = true;

                    }
                }
                if (collecting && timeElapsed)
                {
                    // With a timer and no terminator, the first chunk arriving after the window
                    // ends completes the collection.
                    if ((terminator == "" && milliseconds > 0) ||      //Timer is set and terminator isn't defined
                        (terminator != "" && checkTerminator(msg)))  //Terminator string input and found.
                    {
                        // the data stream contains the terminator
                        // we have found our data. quit and store.
                        Profile.log("Collection Complete");
                        found = true;
                        complete = true;

                        // checkTrigger and checkTerminator cut those strings out of dataStream, so
                        // they are added back here only when requested.
                        if (keepTrigger)
                        {
                            dataStream = trigger + dataStream;
                        }
                        
                        if (keepTerminator)
                        {
                            dataStream += terminator;
                        }

                        saveMessage(dataStream);
                    }
                }
                else
                {
                    found = false;
                }
            }
        }

        public override void afterCompletion()
        {
        }

        /// <summary>
        /// Nothing is stored when no var is configured.
        /// </summary>
        public override void onSuccess()
        {
            if (var != "")
            {
                set(var, collectedData);
            }
        }

        private bool checkTerminator(string msg)
        {
            // tail keeps the last terminator.Length - 1 characters seen plus the new chunk, so a
            // terminator split across two chunks is still found.
            tail += msg;
            if (tail.Contains(terminator))
            {
                string beforeTail = "";
                if (tail.IndexOf(terminator) > 0)
                {
                    beforeTail = tail.Substring(0, tail.IndexOf(terminator));
                }

                // Example: terminator "END" and tail "xyENDzz" give beforeTail "xy" and extra 5,
                // so the last five characters of dataStream, the terminator and what followed it,
                // are dropped.
                int extra = tail.Length - beforeTail.Length;
                int length = dataStream.Length - extra;
                if (length >= 0)
                {
                    dataStream = dataStream.Substring(0, length);
                }

                tail = "";
                return true;
            }
            else
            {
                // Example: with "END", a tail of "abcd" keeps "cd", since three matching
                // characters would already have matched.
                if (tail.Length >= terminator.Length)
                    tail = tail.Substring(tail.Length - (terminator.Length - 1));
                return false;
            }
        }

        private bool checkTrigger()
        {
            if (dataStream.Contains(trigger))
            {
                // Everything up to and including the first trigger is dropped, so dataStream then
                // starts with the collected data.
                dataStream = dataStream.Substring(dataStream.IndexOf(trigger) + trigger.Length);
                return true;
            }
            else
            {
                // While waiting, dataStream keeps only its last trigger.Length - 1 characters;
                // with trigger "GO", a stream "abc" becomes "c".
                if (dataStream.Length >= trigger.Length)
                    dataStream = dataStream.Substring(dataStream.Length - (trigger.Length - 1));
                return false;
            }
        }
    }
}
