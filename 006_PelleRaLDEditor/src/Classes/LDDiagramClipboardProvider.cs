using PelleRa.GraphicEditor.Classes;
using PelleRa.GraphicEditor.Classes.Diagram;
using PelleRa.GraphicEditor.Forms;
using PelleRa.LDEditor.Classes.Drawable;
using PelleRa.LDEditor.Forms;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using PelleRa.SADlg;

namespace PelleRa.LDEditor.Classes
{
	public class LDDiagramClipboardProvider : DiagramClipboardProvider
	{
		public LDDiagramClipboardProvider(FormDiagram form) : base(form)
		{
			
		}

		public override void Copy()
		{
			SourceEditorLanguageCode = _form.EditorLanguageCode;
			var elements = new List<IDrawable>();
			var parents = _form.Diagram.GetSelectedElements().FindAll(e => e is IParent);
			foreach (var parent in parents)
			{
				elements.Add((IDrawable)parent);
				
				// добавление на копирование входов/выходов элементов
				if (parent is BranchPoint)
				{
					var bp = (BranchPoint)parent;
					elements.AddRange(_form.Diagram.GetBranchPointInputs(bp).ToArray());
					elements.AddRange(_form.Diagram.GetBranchPointOutputs(bp).ToArray());
				}
				else
				{
					elements.AddRange(_form.Diagram.GetInputsForElement((IDrawable)parent).ToArray());
					elements.AddRange(_form.Diagram.GetOutputsForElement((IDrawable)parent).ToArray());
				}
			}

			// добавление связей
			// элементы перед которыми нет связей
			{
				List<Line> linesToAdd = new List<Line>();
				var connectables = elements.FindAll(i => i is Input || i is LDInput || (i is BranchPointInputOrOutput && ((BranchPointInputOrOutput)i).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input));
				foreach (IConnectable connectable in connectables)
				{
					// если выход которого подключен к нему добавлен в список копируемых
					var preOutputOrBranchPointInputOutput = _form.Diagram.GetOutputOrBranchPointForConnectableElement(connectable);
					if (elements.Contains((IDrawable)preOutputOrBranchPointInputOutput))
					{
						// добавление всех промежуточных связей
						var line = connectable.PreviousElement as Line;
						while (line != null)
						{
							linesToAdd.Add(line);
							line = line.PreviousElement as Line;
						}
					}
				}
				foreach (var line in linesToAdd)
				{
					if (!elements.Contains(line))
					{
						elements.Add(line);
					}
				}

				Elements = _form.Cloner.CloneElements(elements, _form.Diagram);

				// сброс коннекторов к другим элементам, которые не скопированы
				// элементы перед которыми нет связей
				{
					var inputsWithPrevious = Elements.FindAll(e =>
						(e is Input || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input)) &&
						((IConnectable)e).PreviousElement != null);
					foreach (var connectable in inputsWithPrevious)
					{
						if (!Elements.Contains((IDrawable)((IConnectable)connectable).PreviousElement))
						{
							((IConnectable)connectable).PreviousElement = null;
						}
					}
				}
				// элементы после которыхт нет связей
				{
					// нет связей после
					var outputsWithNext = Elements.FindAll(e =>
						(e is Output || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output)) &&
						((IConnectable)e).NextElement != null);
					foreach (var connectable in outputsWithNext)
					{
						if (!Elements.Contains((IDrawable)((IConnectable)connectable).NextElement))
						{
							((IConnectable)connectable).NextElement = null;
						}
					}
				}
			}
		}

		public override void Paste()
		{
			if (_form.EditorLanguageCode != SourceEditorLanguageCode)
			{
				return;
			}
			if (Elements != null)
			{
				var elements = _form.Cloner.CloneElements(Elements, _form.Diagram);

				// перемещение в центр отображаемой области
				{
					Rectangle containerDisplayRectangle = _form.DrawingPanel.DisplayRectangle;
					Point containerCenterPosition = Coordinate.Round(
						-containerDisplayRectangle.X + (_form.DrawingPanel.Width/2),
						-_form.DrawingPanel.DisplayRectangle.Y + (_form.DrawingPanel.Height/2),
						FormDiagram.GridSize);

					// определяем самую верхнюю левую координату
					var top = Int32.MaxValue;
					var left = Int32.MaxValue;
					foreach (var element in Elements)
					{
						// если ось находится выше
						if (element.Rectangle.Top < top)
						{
							top = element.Rectangle.Top;
						}
						// если левая ось левее
						if (element.Rectangle.Left < left)
						{
							left = element.Rectangle.Left;
						}
					}

					left = Coordinate.Round(left, FormDiagram.GridSize);
					top = Coordinate.Round(top, FormDiagram.GridSize);

					// перемещение элементов в центр
					foreach (var element in Elements)
					{
						if (element is Line)
						{
							var line = (Line)element;
							line.From = new Point(containerCenterPosition.X + line.From.X - left, containerCenterPosition.Y + line.From.Y - top);
							line.To = new Point(containerCenterPosition.X + line.To.X - left, containerCenterPosition.Y + line.To.Y - top);
						}
						else
						{
							element.Rectangle = new Rectangle(containerCenterPosition.X + element.Rectangle.X - left, containerCenterPosition.Y + element.Rectangle.Y - top, element.Rectangle.Width, element.Rectangle.Height);
						}
					}
				}

				// назначение новых идентификаторов rung
				var elementsWithLocalIds = Elements.FindAll(e => e is IParent);
				foreach (IParent element in elementsWithLocalIds)
				{
					// назначение нового id
					element.LocalId = _form.Diagram.GetNextLocalId();
				}

				// добавление в проект
				foreach (var element in Elements)
				{
					_form.Diagram.AddElement(element, false);
				}

				// автоподключение добавленных блоков
				{
					bool automaticConnectionsEnabled =
						Convert.ToBoolean(ConfigManager.DefaultUsr.ReadConfigInt("PelleRa.LDEditor.1.AutomaticConnections", 1));

					if (automaticConnectionsEnabled)
					{

						// элементы перед которыми нет связей
						var connectables = Elements.FindAll(e => e is Input || e is LDInput || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Input));

						var elementsWithoutPrevious = connectables.FindAll(i => ((IConnectable)i).PreviousElement == null);
						foreach (IConnectable connectable in elementsWithoutPrevious)
						{
							var preParent = ((LDDiagram)_form.Diagram).GetParentForConnectableElement(connectable);

							// блок
							if (preParent is Block && _form.Diagram.GetInputsForElement((IDrawable)preParent)[0] != connectable)
							{
								((IConnectable) connectable).PreviousElement = null;
							}
							// естли первый элемент после рейки
							else if (preParent is Contact)
							{
								// создание связи между входом и выходом контакта 
								var yCoordinate = connectable.GetConnectionPoint().Y;
								Line line = new LDLine()
								{
									From = new Point(10, yCoordinate),
									To = new Point(connectable.GetConnectionPoint().X, yCoordinate),
									NextElement = connectable,
								};

								((IConnectable)connectable).PreviousElement = line;
								_form.Diagram.AddElement(line);
							}
						}

						// элементы после которых нет связей
						var outputs = Elements.FindAll(e => e is Output || (e is BranchPointInputOrOutput && ((BranchPointInputOrOutput)e).InputOrOutputType == BranchPointInputOrOutput.TypeEnum.Output));
						var elementsWithoutNext = outputs.FindAll(o => ((IConnectable)o).NextElement == null);
						foreach (IConnectable connectable in elementsWithoutNext)
						{
							var nextParent = ((LDDiagram)_form.Diagram).GetParentForConnectableElement(connectable);

							// блок
							if (nextParent is Block && _form.Diagram.GetOutputsForElement((IDrawable)nextParent)[0] != connectable)
							{
								((IConnectable) connectable).NextElement = null;
							}
							else if (nextParent is Coil)
							{
								// создание связи между выходом катушки и правой рейкой
								var yCoordinate = connectable.GetConnectionPoint().Y;
								Line line = new LDLine()
								{
									From = new Point(connectable.GetConnectionPoint().X, yCoordinate),
									To = new Point(((FormLDDiagram)_form).RightPowerRailX, yCoordinate),
									PreviousElement = connectable,
								};

								((IConnectable)connectable).NextElement = line;
								_form.Diagram.AddElement(line);
							}
						}
					}

					// удаление входов/выходов из списка элементов диаграммы
					_form.Diagram.Elements.RemoveAll(e => e is BranchPointInputOrOutput);
					_form.Diagram.Elements.RemoveAll(e => e is LDInput);
					_form.Diagram.Elements.RemoveAll(e => e is LDOutput);
				}

				Elements = elements;

				_form.RefreshDiagram();

				_form.OperationHistory.SaveDiagramState(_form.Diagram);
			}
		}
	}
}
