using System;
using NCalc;

namespace WelveLio
{
    /// <summary>
    /// While loops like If except that it repeats the scripted commands as
	/// long as its condition is true.
    /// </summary>
    public class While : If
    {
        public While()
        {
        }

        /// <summary>
        /// The body is built by If.buildFromXmlNode, including a trailing else, but the loop never
        /// runs elseScript.
        /// </summary>
        public override bool process()
        {
            bool result = true;
            CommandScript saveCommandScript = Profile.currentScript;
            try
            {
                result = true;
                Profile.log("While: Looping while " + condition);

                // Makes this body the current script while it loops, so a break inside it can set
                // Broke on the right script; the outer script is restored after the loop.
                Profile.currentScript = commandScript;

                // Unlike If, the condition is passed to compare without prepare, so it is
                // evaluated as written on every pass.
                while (result && Profile.compare(condition) && !commandScript.Broke)
                {
                    result = commandScript.run();
                }
                Profile.log("While: Exiting loop");
            }
            catch (Exception e)
            {
                Profile.log("While: ERROR - " + e.Message);
                result = false;
            }
            finally
            {
                // Broke is cleared so the next time this While runs, it starts looping again, and
                // the outer script is current again, after an exception too.
                commandScript.Broke = false;
                Profile.currentScript = saveCommandScript;
            }
            if (!result)
            {
                result = failure();
            }
            return result;
        }
    }
}
