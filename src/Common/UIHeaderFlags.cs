/*
 * Header bit flags in four groups (back state, back kind, action state, action kind), each with a
 * mask member that ORs its group. Bit 0 is unused and Unknown is zero. These masks fit the
 * groupFlags arguments of HasOnlyOneFromGroup and ReplaceGroupFlag.
 */
using System;

namespace RapidServiceRequest.Common
{
    [Flags]
    public enum UIHeaderFlags
    {
        Unknown = 0,

        // Back
        BackEnabled = 1 << 1,   // 00000010
        BackDisabled = 1 << 2,  // 00000100
        BackStates = BackEnabled | BackDisabled, // 6

        // Back
        BackNone = 1 << 3,      // 00001000
        BackPrevious = 1 << 4,  // 00010000
        BackClose = 1 << 5,     // 00100000
        Backs = BackNone | BackPrevious | BackClose, // 56

        // Action
        ActionEnabled = 1 << 6,   // 01000000
        ActionDisabled = 1 << 7,  // 10000000
        ActionStates = ActionEnabled | ActionDisabled, // 192

        // Action
        ActionNone = 1 << 8,      // 100000000
        ActionProfile = 1 << 9,   // 1000000000
        ActionSave = 1 << 10,     // 10000000000
        ActionSelect = 1 << 11,   // 100000000000
        ActionSend = 1 << 12,     // 1000000000000

        /// <summary>
        /// Covers bits 8 to 12: 256 + 512 + 1024 + 2048 + 4096 = 7936.
        /// </summary>
        Actions = ActionNone | ActionProfile | ActionSelect | ActionSave | ActionSend // 7936
    }
}
