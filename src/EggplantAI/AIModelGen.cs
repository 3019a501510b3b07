/*
 * Enterprise Architect add-in that turns the open or selected activity or statechart diagram into
 * an Eggplant AI model file. The host asks EA_GetMenuItems for a menu, EA_GetMenuState enables it
 * only for those diagram types, and EA_MenuClick resolves the diagram and runs MakeModel.
 * MakeModel loads a model template, names it after the diagram, converts the diagram, and either
 * reports an error or saves JSON chosen through a dialog. Conversion runs in two passes, mapping
 * repository element ids to model ids first, and then turning connectors into connections.
 */
namespace EggplantAI {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Windows.Forms;

	public class AIModelGen {
		/// <summary>
		/// EA_GetMenuItems matches this exact string, including the leading '-' and '&amp;', when
		/// the host asks for the submenu.
		/// </summary>
		const string menuHeader = "-&Eggplant AI";
		const string menuItem = "&Create Eggplant AI Model...";

		///////////////////////////////////////////////////////////////////////////////
		// The following are standard Add-In functions, which are called by Enterprise
		// Architect automatically, and may optionally be implemented to define how the
		// Add-In interacts with the system.
		///////////////////////////////////////////////////////////////////////////////
		public string EA_Connect(EA.Repository repository) {
			// no special processing required.
			return "a string";
		}

		/// <summary>
		/// An empty menuName asks for the top-level entry, the header name asks for its items, and
		/// any other name gets an empty string.
		/// </summary>
		public object EA_GetMenuItems(EA.Repository repository, string location, string menuName) {
			switch (menuName) {
				// defines the top level menu option
				case "":
					return menuHeader;

				// defines the submenu options
				case menuHeader:
					string[] subMenus = { menuItem };
					return subMenus;
			}

			return "";
		}

		/// <summary>
		/// Prefers the open diagram, but when none is open or the call comes from outside a
		/// diagram, a diagram selected in the tree replaces it. If the tree selection is not a
		/// diagram, the open diagram (possibly null) is still returned.
		/// </summary>
		public EA.Diagram GetDiagram(EA.Repository repository, string location) {
			EA.Diagram diagram = repository.GetCurrentDiagram();
			if (diagram == null || location != "Diagram") {
				if (repository.GetTreeSelectedItemType() == EA.ObjectType.otDiagram) {
					diagram = repository.GetTreeSelectedObject();
				}
			}
			return diagram;
		}

		/// <summary>
		/// isChecked is left untouched; only Activity and Statechart diagrams enable the item.
		/// </summary>
		public void EA_GetMenuState(EA.Repository repository, string location, string menuName, string itemName, ref bool isEnabled, ref bool isChecked) {
			EA.Diagram diagram = GetDiagram(repository, location);
			if (diagram != null) {
				if (diagram.Type == "Activity" || diagram.Type == "Statechart") {
					isEnabled = true;
				} else {
					isEnabled = false;
				}
			} else {
				isEnabled = false;
			}
		}

		/// <summary>
		/// For an activity diagram, an activity with repository id 12 holding actions 15 and 16
		/// becomes one state, with maps 12→state id and 15, 16→new action ids, which the second
		/// loop uses to resolve connector ends.
		/// </summary>
		public void MakeModelFromDiagram(Eggplant.Model model, EA.Repository repository, EA.Diagram diagram, string stateType, string actionType) {
			var convertedStates = new Dictionary<int, int>();
			var convertedActions = new Dictionary<int, int>();
			foreach (EA.DiagramObject diagramObj in diagram.DiagramObjects) {
				EA.Element element = repository.GetElementByID(diagramObj.ElementID);
				if (element.Type == stateType) {
					var subElements = new List<EA.Element>(element.Elements.Cast<EA.Element>().Where(e => e.Type == actionType));
					// Containers with no child of actionType are skipped entirely, so neither they
					// nor their contents appear in the model.
					if (subElements.Count > 0) {
						// create new state corresponding to element of stateType
						Eggplant.Element state = model.AddState(element.Name) ?? model.GetElement(element.Name, "State");
						convertedStates[element.ElementID] = state.id;
						foreach (EA.Element subElement in subElements) {
							// create new action corresponding to element of actionType
							Eggplant.Element action = model.AddAction(subElement.Name, element.Name);
							convertedActions[subElement.ElementID] = action.id;
						}
					}
				}
			}

			foreach (int key in convertedActions.Keys) {
				EA.Element element = repository.GetElementByID(key);
				Eggplant.Element sourceAction = model.GetElementById(convertedActions[key]);
				// Connectors include those where this element is the supplier; for those
				// SupplierID is the action itself, which the id check below skips.
				var connectors = new List<EA.Connector>(element.Connectors.Cast<EA.Connector>().Where(c => c.Direction == "Source -> Destination"));
				foreach (EA.Connector connector in connectors) {
					if (convertedStates.Keys.Contains(connector.SupplierID)) {
						Eggplant.Element targetState = model.GetElementById(convertedStates[connector.SupplierID]);
						model.AddConnection(sourceAction, targetState);

					} else if (convertedActions.Keys.Contains(connector.SupplierID)) {
						Eggplant.Element targetAction = model.GetElementById(convertedActions[connector.SupplierID]);
						// Only actions with the same parent state are chained, and the target is
						// marked "Sequent".
						if (sourceAction.id != targetAction.id && sourceAction.parentId == targetAction.parentId) {
							model.AddConnection(sourceAction, targetAction);
							targetAction.actionType = "Sequent";
						}
					}
				}
			}
		}

		public void MakeModel(EA.Repository repository, EA.Diagram diagram) {
			Eggplant.Model model = Eggplant.Model.Load(Properties.Resources.Model);
			model.SetName(diagram.Name);
			if (diagram.Type == "Activity") {
				MakeModelFromDiagram(model, repository, diagram, "Activity", "Action");
			} else {
				MakeModelFromDiagram(model, repository, diagram, "State", "State");
			}
			// A stateCounter still at 4 is treated as nothing having been converted, so an error
			// is shown and no file is written.
			if (model.stateCounter == 4) {
				string errorString;
				if (diagram.Type == "Activity") {
					errorString = "no actions found inside activities";
				} else {
					errorString = "no states found inside states";
				}
				MessageBox.Show("Could not create Eggplant AI model: " + errorString + ".", "Eggplant AI", MessageBoxButtons.OK, MessageBoxIcon.Error);
			} else {
				SaveFileDialog dialog = new SaveFileDialog {
					FileName = diagram.Name + ".json",
					Filter="json files (*.json)|*.json",
					AddExtension = true
				};
				// Cancelling the dialog discards the generated model.
				if (dialog.ShowDialog() == DialogResult.OK) {
					// OpenFile creates the chosen file or truncates an existing one.
					System.IO.Stream s = dialog.OpenFile();
					model.Save(s);
					s.Close();
				}
			}
		}

		public void EA_MenuClick(EA.Repository repository, string location, string menuName, string itemName) {
			EA.Diagram diagram = GetDiagram(repository, location);
			MakeModel(repository, diagram);
		}

		public void EA_Disconnect() {
			// Clean up
			GC.Collect();
			GC.WaitForPendingFinalizers();
		}
	}
}
