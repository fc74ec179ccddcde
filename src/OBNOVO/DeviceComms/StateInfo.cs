/*
 * Splits a status string into a category and its message text. A three-character prefix of the
 * form *X* picks the category from the middle letter and is removed from the text. Any other
 * string is kept whole, with no category.
 */
using DeviceComms;
using OBNOVO.DeviceComms.Structures;
using System;

namespace OBNOVO.DeviceComms
{
    struct StateInfo
    {
        public string Description { get; set; }

        public StateTypeEnum Type { get; set; }

        public enum StateTypeEnum
        {
            None,
            /// <summary>
            /// Unknown is an alias of None: both are zero and compare equal.
            /// </summary>
            Unknown = None,
            OperationInfo,
            Comms,
            Error,
            Debug,
            Information
        }

        public StateInfo(string State)
        {
            // Strings of three characters or fewer, even a bare prefix such as "*E*", keep their
            // full text with type None; a null string throws here.
            if (State.Length > 3)
            {
                if (State[0] == '*' && State[2] == '*')
                {
                    switch (State[1])
                    {
                        case 'O':
                            Type = StateTypeEnum.OperationInfo;
                            break;
                        case 'C':
                            Type = StateTypeEnum.Comms;
                            break;
                        case 'E':
                            Type = StateTypeEnum.Error;
                            break;
                        case 'D':
                            Type = StateTypeEnum.Debug;
                            break;
                        case 'I':
                            Type = StateTypeEnum.Information;
                            break;
                        // An unrecognised letter still has its prefix removed, so "*X*Hi" gives
                        // None with "Hi".
                        default:
                            Type = StateTypeEnum.None;
                            break;
                    }
                    // Drops the three prefix characters, so "*E*Low battery" becomes Error with
                    // "Low battery".
                    State = State.Substring(3);
                }
                else
                    Type = StateTypeEnum.None;
            }
            else
                Type = StateTypeEnum.None;

            Description = State;
        }
    }
}
