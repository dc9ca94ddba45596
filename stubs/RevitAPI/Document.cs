// A stand-in for the Revit API: a document with its elements and its selection.
using System;
using System.Collections;
using System.Collections.Generic;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// A project, or with a family manager a family being edited. Its values change only inside a
    /// transaction, which keeps the undo steps in undo.
    /// </summary>
    public class Document
    {
        Dictionary<ElementId, Element> elements = new Dictionary<ElementId, Element>();
        internal List<Action> undo;

        /// <summary>
        /// Revit gives Document no public constructor; documents come from the application.
        /// </summary>
        public Document(Application application, bool isFamilyDocument)
        {
            Application = application;
            SelectedElements = new List<Element>();
            if (isFamilyDocument)
            {
                FamilyManager = new FamilyManager(this);
            }
        }

        public Application Application { get; private set; }
        public FamilyManager FamilyManager { get; private set; }
        public bool IsFamilyDocument { get { return FamilyManager != null; } }
        /// <summary>
        /// Settable here; in Revit IsReadOnly can only be read.
        /// </summary>
        public bool IsReadOnly { get; set; }

        /// <summary>
        /// What the user has selected in the document's view.
        /// </summary>
        public IList<Element> SelectedElements { get; private set; }

        public Element GetElement(ElementId id)
        {
            Element e;
            elements.TryGetValue(id, out e);
            return e;
        }

        /// <summary>
        /// The stand-in has no geometry to bring up to date.
        /// </summary>
        public void Regenerate()
        {
        }

        internal ElementId add(Element e)
        {
            ElementId id = new ElementId(elements.Count + 1);
            elements.Add(id, e);
            return id;
        }

        internal void record(Action undoStep)
        {
            if (undo == null)
            {
                throw new InvalidOperationException("The document is modified outside of a transaction.");
            }
            undo.Add(undoStep);
        }
    }

    public class ElementId
    {
        public ElementId(int id)
        {
            IntegerValue = id;
        }

        public int IntegerValue { get; private set; }

        public override bool Equals(object obj)
        {
            ElementId other = obj as ElementId;
            return other != null && other.IntegerValue == IntegerValue;
        }

        public override int GetHashCode()
        {
            return IntegerValue;
        }
    }

    public class Element
    {
        /// <summary>
        /// Public here; Revit's Element has no public constructor.
        /// </summary>
        public Element(Document document, string name)
        {
            Document = document;
            Name = name;
            Parameters = new List<Parameter>();
            Id = document.add(this);
        }

        public ElementId Id { get; private set; }
        public string Name { get; private set; }
        public Document Document { get; private set; }
        public IList<Parameter> Parameters { get; private set; }
    }

    /// <summary>
    /// A family type, which holds the type parameters of its instances.
    /// </summary>
    public class FamilySymbol : Element
    {
        public FamilySymbol(Document document, string name)
            : base(document, name)
        {
        }
    }

    public class FamilyInstance : Element
    {
        public FamilyInstance(Document document, string name, FamilySymbol symbol)
            : base(document, name)
        {
            Symbol = symbol;
        }

        public FamilySymbol Symbol { get; private set; }
    }

    public class ElementClassFilter
    {
        Type type;

        public ElementClassFilter(Type type)
        {
            this.type = type;
        }

        public bool PassesFilter(Element element)
        {
            return type.IsInstanceOfType(element);
        }
    }

    public class ElementSet : IEnumerable<Element>
    {
        List<Element> elements = new List<Element>();

        public void Insert(Element element)
        {
            elements.Add(element);
        }

        public IEnumerator<Element> GetEnumerator()
        {
            return elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
