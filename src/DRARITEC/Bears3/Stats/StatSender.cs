using System.Collections.Generic;
using UnityEngine;

namespace DRARITEC.Bears3.Stats
{
    /// <summary>
    /// The game's analytics events. No analytics service is linked, so each event is written to the
    /// log and kept in Sent.
    /// </summary>
    public class StatSender
    {
        private static StatSender _instance;

        public static StatSender Instance
        {
            get { return _instance ?? (_instance = new StatSender()); }
        }

        /// <summary>
        /// Events sent so far, as "name value parameter,...".
        /// </summary>
        public List<string> Sent { get; } = new List<string>();

        public void SendEvent(string eventName, string value, string[] parameters)
        {
            string line = eventName + " " + value + " " + string.Join(",", parameters);
            Sent.Add(line);
            Debug.Log("[Stats] " + line);
        }
    }
}
