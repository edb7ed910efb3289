/*
 * Bit helpers for UIHeaderFlags: check that every required flag is set, check that exactly one
 * given flag of a group is set, replace a group's bits in place through a ref receiver, and OR
 * flags together.
 */
namespace RapidServiceRequest.Common
{
    public static class HeaderActionExtensions
    {
        public static bool HasFlags(
            this UIHeaderFlags value,
            params UIHeaderFlags[] requiredFlags
            )
        {
            // An empty list gives false instead of the true that the loop would return.
            if (requiredFlags?.Length == 0)
            {
                return false;
            }

            foreach (var r in requiredFlags)
            {
                // All bits of each required flag must be set; e.g. value BackEnabled|ActionSave
                // with r = BackStates gives 2 & 6 = 2, not 6, so false.
                if ((value & r) != r)
                {
                    return false;
                }
            }

            return true;
        }

        public static bool HasOnlyOneFromGroup(
            this UIHeaderFlags value,
            UIHeaderFlags groupFlags,
            UIHeaderFlags toHas
        )
        {
            if (!groupFlags.HasFlag(toHas))
            {
                throw new System.Exception("Flag not in group");
            }

            // The other bits of the group must be clear; e.g. group BackStates with value
            // BackEnabled|BackDisabled masks to 6, not 2, so false.
            if ((value & groupFlags) != toHas)
            {
                return false;
            }

            return value.HasFlag(toHas);
        }

        public static void ReplaceGroupFlag(
            this ref UIHeaderFlags value,
            UIHeaderFlags groupFlags,
            UIHeaderFlags newValue
        )
        {
            // Clears every bit in the group first so the old member can't linger; newValue isn't
            // checked against the group.
            value &= ~groupFlags;

            value |= newValue;
        }


        public static UIHeaderFlags Aggregate(
            this UIHeaderFlags[] flags)
        {
            var agg = UIHeaderFlags.Unknown;

            foreach (var item in flags)
            {
                agg |= item;
            }

            return agg;
        }

        public static UIHeaderFlags Aggregate(
            this UIHeaderFlags flag,
            UIHeaderFlags otherFlag)
        {
            return flag | otherFlag;
        }
    }
}
