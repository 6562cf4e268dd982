/*
 * Declares delegate signatures for error, cycle start/end, breakpoint and stop notifications.
 */
namespace VMClass
{
	public delegate void CodeErrorEvent(string sErrorMessage);
	
	public delegate void CycleStartEvent();
	public delegate void CycleEndEvent();
	
	/// <summary>
	/// A ushort index limits values to 0 through 65535.
	/// </summary>
	public delegate void BreakpointEvent(ushort index);
	
	public delegate void StoppedEvent(int reason);
	

}
