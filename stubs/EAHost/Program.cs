// Stand-in for Enterprise Architect's add-in host: it fills a repository from a JSON file
// and calls the add-in as EA does when it loads it, shows its menu and the user picks the item.
// Usage: EAHost <repository.json> <diagram name> <Diagram|TreeView>
namespace EAHost {
	using System;
	using System.IO;
	using System.Linq;
	using Newtonsoft.Json;

	static class Program {
		[STAThread]
		static void Main(string[] args) {
			EA.Repository repository = JsonConvert.DeserializeObject<EA.Repository>(File.ReadAllText(args[0]));
			EA.Diagram diagram = repository.Diagrams.First(d => d.Name == args[1]);
			string location = args[2];
			if (location == "Diagram") {
				repository.CurrentDiagram = diagram;
			} else {
				repository.TreeSelected = diagram;
			}

			var addIn = new EggplantAI.AIModelGen();
			addIn.EA_Connect(repository);
			string header = (string)addIn.EA_GetMenuItems(repository, location, "");
			Console.WriteLine("menu: " + header);
			foreach (string item in (string[])addIn.EA_GetMenuItems(repository, location, header)) {
				bool isEnabled = false, isChecked = false;
				addIn.EA_GetMenuState(repository, location, header, item, ref isEnabled, ref isChecked);
				Console.WriteLine("item: " + item + (isEnabled ? " (enabled)" : " (disabled)"));
				if (isEnabled) {
					addIn.EA_MenuClick(repository, location, header, item);
				}
			}
			addIn.EA_Disconnect();
		}
	}
}
