/*
 * Tests the add-in through its EA callbacks and through the conversion of a diagram into an
 * Eggplant model. Repositories are written as JSON in the same form the host stub reads. Make
 * repeats the menu command without its dialogs: it loads the embedded base model, names it after
 * the first diagram and converts using element types chosen by that diagram's type. Enabled builds
 * a repository that holds only diagram types and reads back the menu state.
 */
namespace EggplantAI.Tests {
	using System.IO;
	using System.Text;
	using Newtonsoft.Json;
	using Xunit;

	public class AIModelGenTests {
		/// <summary>
		/// The callbacks are expected to return these strings exactly, ampersands and leading dash
		/// included.
		/// </summary>
		const string Header = "-&Eggplant AI";
		const string Item = "&Create Eggplant AI Model...";
		/// <summary>
		/// xUnit creates a new test class instance for each test, so no test shares this add-in
		/// with another.
		/// </summary>
		readonly AIModelGen addIn = new AIModelGen();

		// what MakeModel does short of its dialogs, on a repository in the host's JSON form
		static Eggplant.Model Make(string json) {
			EA.Repository repository = JsonConvert.DeserializeObject<EA.Repository>(json);
			EA.Diagram diagram = repository.Diagrams[0];
			Eggplant.Model model = Eggplant.Model.Load(Properties.Resources.Model);
			model.SetName(diagram.Name);
			// Only "Activity" gives Activity containers with Action children. Any other type, such
			// as Statechart, converts State containers holding State children.
			bool activity = diagram.Type == "Activity";
			new AIModelGen().MakeModelFromDiagram(model, repository, diagram, activity ? "Activity" : "State", activity ? "Action" : "State");
			return model;
		}

		bool Enabled(string location, string current, string selected) {
			var repository = new EA.Repository {
				CurrentDiagram = current == null ? null : new EA.Diagram { Type = current },
				TreeSelected = selected == null ? null : new EA.Diagram { Type = selected }
			};
			// Starting at true means a false result shows that EA_GetMenuState itself cleared the
			// flag.
			bool isEnabled = true, isChecked = false;
			addIn.EA_GetMenuState(repository, location, Header, Item, ref isEnabled, ref isChecked);
			return isEnabled;
		}

		[Fact]
		public void ConnectsGivesHeaderThenItsItemAndDisconnects() {
			var repository = new EA.Repository();
			Assert.NotNull(addIn.EA_Connect(repository));
			Assert.Equal(Header, addIn.EA_GetMenuItems(repository, "", ""));
			Assert.Equal(new[] { Item }, addIn.EA_GetMenuItems(repository, "", Header));
			Assert.Equal("", addIn.EA_GetMenuItems(repository, "", Item));
			addIn.EA_Disconnect();
		}

		/// <summary>
		/// In the Diagram location the current diagram decides, and the tree selection is read only
		/// when no diagram is current. TreeView reads only the tree selection.
		/// </summary>
		[Theory]
		[InlineData("Diagram", "Activity", null, true)]
		[InlineData("Diagram", "Statechart", null, true)]
		[InlineData("Diagram", "Logical", "Activity", false)]
		[InlineData("Diagram", null, null, false)]
		[InlineData("Diagram", null, "Statechart", true)]
		[InlineData("TreeView", "Logical", "Activity", true)]
		[InlineData("TreeView", "Activity", "Logical", false)]
		public void MenuIsEnabledOnlyForActivityAndStatechart(string location, string current, string selected, bool enabled) {
			Assert.Equal(enabled, Enabled(location, current, selected));
		}

		[Fact]
		public void ActivityDiagramBecomesStatesActionsAndConnections() {
			// The second 'A' is merged into the first, so a3 gets A's parent. The 'Unspecified'
			// connector from a1 is not recorded as a connection.
			Eggplant.Model model = Make(@"{Elements: [
				{ElementID: 1, Name: 'A', Type: 'Activity', Elements: [
					{ElementID: 2, Name: 'a1', Type: 'Action', Connectors: [
						{Direction: 'Source -> Destination', SupplierID: 3}, {Direction: 'Unspecified', SupplierID: 4}]},
					{ElementID: 3, Name: 'a2', Type: 'Action', Connectors: [{Direction: 'Source -> Destination', SupplierID: 4}]}]},
				{ElementID: 4, Name: 'B', Type: 'Activity', Elements: [
					{ElementID: 5, Name: 'b1', Type: 'Action', Connectors: [{Direction: 'Source -> Destination', SupplierID: 2}]}]},
				{ElementID: 6, Name: 'A', Type: 'Activity', Elements: [{ElementID: 7, Name: 'a3', Type: 'Action'}]}],
				Diagrams: [{Name: 'Flow', Type: 'Activity', DiagramObjects: [{ElementID: 1}, {ElementID: 4}, {ElementID: 6}]}]}");
			Eggplant.Element a = model.GetElement("A", "State"), b = model.GetElement("B", "State");
			Eggplant.Element a1 = model.GetElement("a1", "Action"), a2 = model.GetElement("a2", "Action");
			// The base model alone leaves the counter at 4 (see the empty case below), and each
			// created state adds one: A and B give 4 + 2 = 6.
			Assert.Equal(6, model.stateCounter);
			Assert.Equal(new int?[] { a.id, a.id, b.id, a.id }, new[] { a1.parentId, a2.parentId, model.GetElement("b1", "Action").parentId, model.GetElement("a3", "Action").parentId });
			Assert.Equal(new[] { a2.id }, a1.connectedStates.ConvertAll(c => c.stateRef));
			// a2's connector targets B, a container, so it refers to B's state id.
			Assert.Equal(new[] { b.id }, a2.connectedStates.ConvertAll(c => c.stateRef));
			Assert.Equal(new[] { "Normal", "Sequent" }, new[] { a1.actionType, a2.actionType });
			// b1's connector targets an action in another container, and no connection is kept for
			// it.
			Assert.Null(model.GetElement("b1", "Action").connectedStates);

			var stream = new MemoryStream();
			model.Save(stream);
			string json = Encoding.UTF8.GetString(stream.ToArray());
			// SetName renamed the base model's root element, which keeps id 0. The base model also
			// holds StateOut with id 1.
			Assert.Contains("{\"name\":\"Flow\",\"type\":\"Root\",\"id\":0}", json);
			Assert.Contains("\"name\":\"StateOut\",\"type\":\"State\",\"id\":1,", json);
		}

		[Fact]
		public void StatechartStatesHoldingSubstatesBecomeStatesAndActions() {
			Eggplant.Model model = Make(@"{Elements: [
				{ElementID: 1, Name: 'Idle', Type: 'State', Elements: [
					{ElementID: 2, Name: 'Waiting', Type: 'State', Connectors: [{Direction: 'Source -> Destination', SupplierID: 3}]}]},
				{ElementID: 3, Name: 'Busy', Type: 'State', Elements: [{ElementID: 4, Name: 'Working', Type: 'Action'}]}],
				Diagrams: [{Name: 'Machine', Type: 'Statechart', DiagramObjects: [{ElementID: 1}, {ElementID: 3}]}]}");
			Eggplant.Element idle = model.GetElement("Idle", "State"), waiting = model.GetElement("Waiting", "Action");
			// Only Idle is added: 4 + 1 = 5.
			Assert.Equal(5, model.stateCounter);
			Assert.Equal(idle.id, waiting.parentId);
			// Busy holds only an Action, and a statechart converts only State children, so Busy
			// creates nothing.
			Assert.Null(model.GetElement("Busy", "State"));
			// Waiting's connector points to Busy, which has no model element, so no connection is
			// recorded.
			Assert.Null(waiting.connectedStates);
		}

		[Fact]
		public void ActivitiesWithoutActionsConvertNothing() {
			Eggplant.Model model = Make(@"{Elements: [{ElementID: 1, Name: 'A', Type: 'Activity', Elements: [{ElementID: 2, Name: 'n', Type: 'Note'}]}],
				Diagrams: [{Name: 'Empty', Type: 'Activity', DiagramObjects: [{ElementID: 1}]}]}");
			// With no Action children, nothing is added to the base model's two elements and
			// counter.
			Assert.Equal(4, model.stateCounter);
			Assert.Equal(2, model.elements.Count);
		}
	}
}
