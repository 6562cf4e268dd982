/*
 * Serializable record of a group ID and a mask ID, alongside one constant.
 */
using System;

namespace PelleRa.STComp05
{
	[Serializable]
	public class GroupMembership
	{
		public const int midAdvanced = 1;
		public int GroupID;
		public int MaskID;
	}
}
