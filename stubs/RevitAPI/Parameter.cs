// A stand-in for the Revit API: parameters and their definitions.
using System;

namespace Autodesk.Revit.DB
{
    public enum ParameterType { Length, Area, Volume, Angle, Slope, Number, Integer }

    public enum StorageType { Integer, Double }

    public enum BuiltInParameterGroup { PG_GEOMETRY, PG_GRAPHICS }

    public class Definition
    {
        public Definition(string name, ParameterType parameterType, BuiltInParameterGroup parameterGroup)
        {
            Name = name;
            ParameterType = parameterType;
            ParameterGroup = parameterGroup;
        }

        public string Name { get; private set; }
        public ParameterType ParameterType { get; private set; }
        public BuiltInParameterGroup ParameterGroup { get; private set; }
        public bool IsReadOnly { get; set; }

        internal StorageType storageType()
        {
            return ParameterType == ParameterType.Integer ? StorageType.Integer : StorageType.Double;
        }

        /// <summary>
        /// The value as the storage type keeps it: an integer parameter keeps the nearest whole
        /// number.
        /// </summary>
        internal double store(double value)
        {
            return storageType() == StorageType.Integer ? Math.Round(value) : value;
        }

        /// <summary>
        /// Angles are kept in radians and shown in degrees; other values are shown as kept.
        /// </summary>
        internal string format(double value)
        {
            if (ParameterType == ParameterType.Angle)
            {
                return (value * 180 / Math.PI).ToString("0.##") + "°";
            }
            return value.ToString("0.###");
        }
    }

    /// <summary>
    /// A parameter of an element. It has an element of its own in the document, so that its Id
    /// resolves there, and it has no value until one is set.
    /// </summary>
    public class Parameter
    {
        double? value;

        public Parameter(Element element, Definition definition)
        {
            Element = element;
            Definition = definition;
            Id = new Element(element.Document, definition.Name).Id;
            element.Parameters.Add(this);
        }

        public Element Element { get; private set; }
        public ElementId Id { get; private set; }
        public Definition Definition { get; private set; }
        public bool IsReadOnly { get; set; }
        public bool HasValue { get { return value.HasValue; } }
        public StorageType StorageType { get { return Definition.storageType(); } }

        public int AsInteger()
        {
            return (int)value.GetValueOrDefault();
        }

        public double AsDouble()
        {
            return value.GetValueOrDefault();
        }

        public string AsValueString()
        {
            return value.HasValue ? Definition.format(value.Value) : null;
        }

        public void Set(double value)
        {
            if (IsReadOnly)
            {
                throw new InvalidOperationException("The parameter " + Definition.Name + " is read-only.");
            }
            double? old = this.value;
            Element.Document.record(() => this.value = old);
            this.value = Definition.store(value);
        }
    }
}
