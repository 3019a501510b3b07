// Stand-in for Enterprise Architect's interop object model (EA.Repository, EA.Diagram,
// EA.DiagramObject, EA.Element, EA.Connector), which can't be had here: plain classes
// holding the members the add-in calls, and what a host needs to fill a repository.
namespace EA {
	using System.Collections.Generic;

	public class Repository {
		public List<Element> Elements { get; set; } = new List<Element>();
		public List<Diagram> Diagrams { get; set; } = new List<Diagram>();
		public Diagram CurrentDiagram { get; set; }
		public object TreeSelected { get; set; }

		public Diagram GetCurrentDiagram() {
			return CurrentDiagram;
		}

		public ObjectType GetTreeSelectedItemType() {
			if (TreeSelected is Diagram) {
				return ObjectType.otDiagram;
			}
			return TreeSelected is Element ? ObjectType.otElement : ObjectType.otNone;
		}

		public dynamic GetTreeSelectedObject() {
			return TreeSelected;
		}

		/// <summary>
		/// An ID that matches no element gives null in this stub, unlike Enterprise Architect,
		/// which throws an exception.
		/// </summary>
		public Element GetElementByID(int elementID) {
			return Find(Elements, elementID);
		}

		static Element Find(IEnumerable<Element> elements, int elementID) {
			foreach (Element element in elements) {
				Element found = element.ElementID == elementID ? element : Find(element.Elements, elementID);
				if (found != null) {
					return found;
				}
			}
			return null;
		}
	}

	public class Diagram {
		public string Name { get; set; }
		public string Type { get; set; }
		public List<DiagramObject> DiagramObjects { get; set; } = new List<DiagramObject>();
	}

	public class DiagramObject {
		public int ElementID { get; set; }
	}

	public class Element {
		public int ElementID { get; set; }
		public string Name { get; set; }
		public string Type { get; set; }
		public List<Element> Elements { get; set; } = new List<Element>();
		public List<Connector> Connectors { get; set; } = new List<Connector>();
	}

	public class Connector {
		public string Direction { get; set; }
		public int SupplierID { get; set; }
	}
}
