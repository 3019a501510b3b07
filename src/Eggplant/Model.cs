/*
 * Holds an Eggplant AI model as classes that Newtonsoft.Json reads from JSON text and writes back
 * to a stream. States and actions share one flat element list, where actions point to their state
 * through parentId and connections point to a target through its id. New ids are always one past
 * the largest id in the list, and the state and action counters are bumped as elements are added.
 * Every method but Load assumes the loaded JSON supplied a non-null elements list.
 */
namespace Eggplant {
	using Newtonsoft.Json;
	using System.Linq;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Property names are written to JSON exactly as spelled, so renaming one changes the saved
	/// key.
	/// </summary>
	public class Parameter {
		public int id { get; set; }
		public string name { get; set; }
		public string type { get; set; }
		public string initial { get; set; }
		public string random { get; set; }
		public List<string> ranges { get; set; }
	}

	/// <summary>
	/// AddConnection stores the target element's id here, and that target may be an action as well
	/// as a state.
	/// </summary>
	public class ConnectedState {
		public int stateRef { get; set; }
	}

	/// <summary>
	/// Most members are nullable so that Save, which ignores nulls, leaves out every field an
	/// element never set.
	/// </summary>
	public class Element {
		public string name { get; set; }
		public string type { get; set; }
		public int id { get; set; }
		/// <summary>
		/// AddState sets this to 0, while an action gets its owning state's id, or stays null when
		/// AddAction cannot find the owner.
		/// </summary>
		public int? parentId { get; set; }
		public decimal? dx { get; set; }
		public decimal? dy { get; set; }
		public decimal? textX { get; set; }
		public decimal? textY { get; set; }
		public decimal? shapeWidth { get; set; }
		public decimal? shapeHeight { get; set; }
		public string stateType { get; set; }
		public bool? invisible { get; set; }
		public string actionType { get; set; }
		public string sortingType { get; set; }
		public int? callLimit { get; set; }
		public int? weight { get; set; }
		public List<Parameter> parameters { get; set; }
		public List<ConnectedState> connectedStates { get; set; }
	}

	public class Model {
		/// <summary>
		/// Incremented only by AddState; MakeModel reads it to decide whether any state was
		/// converted.
		/// </summary>
		public int stateCounter { get; set; }
		public int actionCounter { get; set; }
		public int parameterCounter { get; set; }
		public string ePFhost { get; set; }
		public string ePFsuite { get; set; }
		public string path { get; set; }
		public int verbosity { get; set; }
		public bool snippetFull { get; set; }
		public bool allSnippetsDisabled { get; set; }
		public bool runCleanupAfterAbort { get; set; }
		public bool performanceTimings { get; set; }
		public List<Element> elements { get; set; }
		public List<string> testcases { get; set; }
		public List<string> tags { get; set; }
		public string version { get; set; }

		public static Model Load(string json) {
			return JsonConvert.DeserializeObject<Model>(json);
		}

		/// <summary>
		/// Returns the first element matching both name and type, or null when none does.
		/// </summary>
		public Element GetElement(string name, string type) {
			return elements.Where(e => e.name == name && e.type == type).FirstOrDefault();
		}

		public Element GetElementById(int id) {
			return elements.Where(e => e.id == id).FirstOrDefault();
		}

		/// <summary>
		/// First throws InvalidOperationException when no element has type "Root".
		/// </summary>
		public void SetName(string name) {
			elements.Where(e => e.type == "Root").First().name = name;
		}

		/// <summary>
		/// Max throws on an empty list; for ids 0, 3 and 7 the next id is 8.
		/// </summary>
		public int GetNextId() {
			return elements.Select(e => e.id).Max() + 1;
		}

		/// <summary>
		/// A duplicate state name adds nothing and returns null, so callers fall back to
		/// GetElement.
		/// </summary>
		public Element AddState(string name) {
			if (GetElement(name, "State") == null) {
				int id = GetNextId();
				Element state = new Element {
					id = id,
					name = name,
					type = "State",
					parentId = 0,
					stateType = "Normal",
					invisible = false,
					sortingType = "B"
				};
				elements.Add(state);
				stateCounter++;
				return state;
			} else {
				return null;
			}
		}

		/// <summary>
		/// No duplicate check is made, so two actions may share a name.
		/// </summary>
		public Element AddAction(string name, string owner = null) {
			int id = GetNextId();
			Element action = new Element {
				id = id,
				name = name,
				type = "Action",
				textX = 40,
				textY = 22.5m,
				actionType = "Normal",
				sortingType = "C",
				callLimit = 0,
				weight = 100
			};
			if (owner != null) {
				Element st = GetElement(owner, "State");
				if (st != null) {
					action.parentId = st.id;
				}
			}
			elements.Add(action); 
			actionCounter++;
			return action;
		}

		public void AddConnection(Element source, Element destination) {
			ConnectedState conn = new ConnectedState {
				stateRef = destination.id
			};
			// Loaded elements may lack this list, so it is created on first use.
			if (source.connectedStates == null) { 
				source.connectedStates = new List<ConnectedState>(); 
			}
			source.connectedStates.Add(conn);
		}

		public void Save(Stream stream) {
			JsonSerializer js = new JsonSerializer();
			js.NullValueHandling = NullValueHandling.Ignore;
			// Disposing the writer flushes it and also closes the stream passed in.
			using (var sw = new StreamWriter(stream))
            using (JsonWriter writer = new JsonTextWriter(sw))
            {
                 js.Serialize(writer, this);	
            }
		}
	}
}
