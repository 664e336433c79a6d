using System;

namespace PS.MelveNex
{
    /// <summary>Strong type for various cmdlets 
    /// </summary>
    public static class EnumOfParameters 
    {
        /// <summary>Strong type for "IndexOfSearch" parameter of Remove-P3XMailbox command 
        /// </summary>
        public struct IDSearchIndex
        {
            /// <summary>
            /// A wrapper around a string so that -Index accepts either positions or
            /// "mailbox:server" text. The implicit conversions work in both directions.
            /// </summary>
            private string VALUE;
            public static implicit operator string (IDSearchIndex value)
            {
              return value.VALUE;
            }

            public static implicit operator IDSearchIndex(string value)
            {
                return new IDSearchIndex() { VALUE = value };
            }
        }

        /// <summary>Enum of authentication type
        /// </summary>
        public enum Authentication : int
        {
            /// <summary>
            /// These numeric values are passed to AppendUserSettings as a byte, so they must stay
            /// within 0..255.
            /// </summary>
            AUTO = 0,
            CLEAR_TEXT = 1,
            APOP = 2,
            CRAM_D5 = 3,
            PLAIN = 4
        }
        
        /// <summary>Enum with On - Off
        /// </summary>
		public enum OnOff : int
        {
            /// <summary>
            /// Off must stay 0 and On must stay 1. Set-P3XConnector turns these values into bool
            /// with Convert.ToBoolean.
            /// </summary>
            Off,
            On
        }

        /// <summary>Enum protocol type
        /// </summary>
        public enum Protocol : int
        {
            POP = 0,
            IMAP = 1
        }

        /// <summary>Enum with timeouts
        /// </summary>
        public enum TimeOut : int
        {
            /// <summary>
            /// TOI is 0. The other members are in seconds, so TO1 = 600 is ten minutes.
            /// </summary>
            TOI,
            TO1 = 600,
            TO2 = 1200,
            TO3 = 1800,
            TO4 = 2400,
            TO5 = 3000
        }


    }
}
