/*
 * Maps numeric group IDs to message-resource display names, and describes an I/O address range by
 * its low and high bounds.
 */
namespace PelleRa.STComp05
{
	public static class GroupName
	{
		public static string GetGroupName(int groupID)
		{
			// IDs 1 to 13 each have their own message string; 0, negatives and anything above 13
			// fall to the undefined-group text.
			switch (groupID)
			{
				case 1:
					return Messages.Group_01;
				case 2:
					return Messages.Group_02;
				case 3:
					return Messages.Group_03;
				case 4:
					return Messages.Group_04;
				case 5:
					return Messages.Group_05;
				case 6:
					return Messages.Group_06;
				case 7:
					return Messages.Group_07;
				case 8:
					return Messages.Group_08;
				case 9:
					return Messages.Group_09;
				case 10:
					return Messages.Group_10;
				case 11:
					return Messages.Group_11;
				case 12:
					return Messages.Group_12;
				case 13:
					return Messages.Group_13;
				default:
					return Messages.Group_Undefined;
			}
		}
	}

	public class IOReservedRegion
	{
		public int lowAddress;
		public int highAddress;

		public IOReservedRegion()
		{ }

		/// <summary>
		/// Chains to the empty constructor, then stores both bounds exactly as given.
		/// </summary>
		public IOReservedRegion(int low, int high)
			: this()
		{
			lowAddress = low;
			highAddress = high;
		}
	}
}
