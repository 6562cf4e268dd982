/*
 * Condition expression tagged pre or post; ToString shows '[PRE] expr', and '[POST] expr' for any
 * other type.
 */
namespace PelleRa.GraphicEditor.Classes
{
	public class Condition
	{
		public string Expression { get; set; }
		public ConditionTypeEnum Type { get; set; }

		public override string ToString()
		{	
			return string.Format("[{0}] {1}", Type == ConditionTypeEnum.Pre ? "PRE" : "POST", Expression);
		}
	}
}
