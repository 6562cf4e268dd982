namespace PelleRa.FBDEditor.Classes
{
	using System.Collections.Generic;
	using PelleRa.FBDEditor.Classes.Drawable;
	using PelleRa.GraphicEditor.Classes;
	using PelleRa.GraphicEditor.Classes.Diagram;
	using PelleRa.GraphicEditor.Forms;

	/// <summary>
	/// Execute Graphic Editor diagrams.
	/// </summary>
	public class FBDDiagramExecution : DiagramExecution
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FBDDiagramExecution"/> class.
		/// </summary>
		/// <param name="form">Form.</param>
		public FBDDiagramExecution(FormDiagram form) : base(form) { }

		/// <summary>
		/// Gets local variables names.
		/// </summary>
		/// <returns>Local variables names.</returns>
		/// <param name="diagram">Diagram.</param>
		protected override List<string> GetLocalVariablesNames(GraphicDiagram diagram)
		{
			List<string> localVariablesNames = new List<string>();
			
			// Constants are Variables too but have no name to declare, so they are skipped. A name
			// used by several elements appears once for each.
			foreach (IDrawable element in diagram.Elements)
			{
				if (element is Variable && !(element is Constant))
				{
					Variable variable = (Variable)element;
					localVariablesNames.Add(variable.Name);
				}
			}
			
			return localVariablesNames;
		}
	}
}
