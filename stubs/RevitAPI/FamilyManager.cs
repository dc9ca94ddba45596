// A stand-in for the Revit API: the family manager of a family document.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    /// <summary>
    /// The family's parameters and types; values are written to the current type.
    /// </summary>
    public class FamilyManager
    {
        Document document;

        internal FamilyManager(Document document)
        {
            this.document = document;
            Parameters = new FamilyParameterSet();
        }

        public FamilyType CurrentType { get; private set; }
        public FamilyParameterSet Parameters { get; private set; }

        /// <summary>
        /// Adds a type and makes it the current one.
        /// </summary>
        public FamilyType NewType(string name)
        {
            // The stub keeps no list of types and does not check the name; Revit throws when the
            // family already has a type of that name.
            CurrentType = new FamilyType(name);
            return CurrentType;
        }

        public FamilyParameter AddParameter(string name, BuiltInParameterGroup group, ParameterType type)
        {
            // The stub accepts a second parameter with a name that is already in use, where Revit
            // throws.
            FamilyParameter p = new FamilyParameter(new Element(document, name).Id, new Definition(name, type, group));
            Parameters.parameters.Add(p);
            return p;
        }

        /// <summary>
        /// The stand-in has no dimensions to lock.
        /// </summary>
        public bool IsParameterLocked(FamilyParameter parameter)
        {
            return false;
        }

        public void Set(FamilyParameter parameter, double value)
        {
            if (CurrentType == null)
            {
                throw new InvalidOperationException("The family has no current type.");
            }
            if (parameter.IsReadOnly || parameter.IsDeterminedByFormula)
            {
                throw new InvalidOperationException("The parameter " + parameter.Definition.Name + " can't be set.");
            }
            Dictionary<FamilyParameter, double> values = CurrentType.values;
            double old;
            bool had = values.TryGetValue(parameter, out old);
            document.record(() =>
            {
                if (had)
                    values[parameter] = old;
                else
                    values.Remove(parameter);
            });
            values[parameter] = parameter.Definition.store(value);
        }
    }

    public class FamilyParameter
    {
        internal FamilyParameter(ElementId id, Definition definition)
        {
            Id = id;
            Definition = definition;
        }

        public ElementId Id { get; private set; }
        public Definition Definition { get; private set; }
        public StorageType StorageType { get { return Definition.storageType(); } }
        /// <summary>
        /// These three flags can be set here; in Revit they can only be read.
        /// </summary>
        public bool IsReadOnly { get; set; }
        public bool IsDeterminedByFormula { get; set; }
        public bool IsReporting { get; set; }
    }

    public class FamilyParameterSet : IEnumerable<FamilyParameter>
    {
        internal List<FamilyParameter> parameters = new List<FamilyParameter>();

        public int Size { get { return parameters.Count; } }

        public IEnumerator<FamilyParameter> GetEnumerator()
        {
            return parameters.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// A type of the family, with its own value for each parameter that has been set.
    /// </summary>
    public class FamilyType
    {
        internal Dictionary<FamilyParameter, double> values = new Dictionary<FamilyParameter, double>();

        internal FamilyType(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public double? AsDouble(FamilyParameter parameter)
        {
            double v;
            if (parameter.StorageType != StorageType.Double || !values.TryGetValue(parameter, out v))
                return null;
            return v;
        }

        public int? AsInteger(FamilyParameter parameter)
        {
            double v;
            if (parameter.StorageType != StorageType.Integer || !values.TryGetValue(parameter, out v))
                return null;
            return (int)v;
        }

        public string AsValueString(FamilyParameter parameter)
        {
            double v;
            return values.TryGetValue(parameter, out v) ? parameter.Definition.format(v) : null;
        }
    }
}
