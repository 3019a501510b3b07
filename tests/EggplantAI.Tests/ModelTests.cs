/*
 * Checks that Model creates, looks up, links and serialises elements, starting from a JSON model
 * that holds only a root.
 */
namespace EggplantAI.Tests {
	using System.IO;
	using System.Text;
	using Xunit;

	public class ModelTests {
		[Fact]
		public void AddsLooksUpAndSavesWithoutNulls() {
			Eggplant.Model model = Eggplant.Model.Load("{stateCounter: 1, elements: [{name: 'Root', type: 'Root', id: 0}]}");
			Eggplant.Element state = model.AddState("S");
			// A state name that already exists gives null instead of a second state.
			Assert.Null(model.AddState("S"));
			Eggplant.Element action = model.AddAction("a", "S");
			// The parent 'T' does not exist, so the action is created with no parentId.
			Eggplant.Element orphan = model.AddAction("b", "T");
			model.AddConnection(action, state);
			Assert.Equal(new[] { 1, 2 }, new[] { state.id, action.id });
			Assert.Equal(new int?[] { 1, null }, new[] { action.parentId, orphan.parentId });
			Assert.Same(action, model.GetElementById(2));
			Assert.Equal(2, model.stateCounter);
			Assert.Equal(2, model.actionCounter);

			var stream = new MemoryStream();
			model.Save(stream);
			string json = Encoding.UTF8.GetString(stream.ToArray());
			// The orphan's null parentId, and any other null, is left out of the output rather
			// than written as null.
			Assert.DoesNotContain("null", json);
			Assert.Contains("{\"name\":\"b\",\"type\":\"Action\",\"id\":3,\"textX\":40.0,", json);
			Assert.Contains("\"connectedStates\":[{\"stateRef\":1}]", json);
		}
	}
}
