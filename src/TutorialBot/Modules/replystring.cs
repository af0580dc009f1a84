/*
 * Holds a fixed list of two animated image addresses that other code can read when building
 * replies.
 */
using System.Collections.Generic;

namespace TutorialBot.Modules
{
    class replystring
    {
        /// <summary>
        /// Initialized per instance, so each replystring object gets its own modifiable list.
        /// </summary>
        public List<string> sleepurl = new List<string>
        {
            "https://media0.giphy.com/media/xT8qBvH1pAhtfSx52U/giphy.gif?cid=ecf05e47d20266551089f2437152481ba383a4dee4129685&rid=giphy.gif",
            "https://media2.giphy.com/media/LTYT5GTIiAMBa/giphy.gif?cid=ecf05e47d20266551089f2437152481ba383a4dee4129685&rid=giphy.gif"
        };
    }
}
