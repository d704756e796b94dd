using System;
using UnityEngine;

namespace Rentetor.Tools.PropertyDriver
{
    /// <summary>
    /// A property that a component drives on another object: the object and the serialized path
    /// of the property. Components list them so the editor does not save what they overwrite.
    /// </summary>
    public readonly struct SDrivenProperty : IEquatable<SDrivenProperty>
    {
        public readonly UnityEngine.Object target;
        public readonly string propertyPath;

        public SDrivenProperty(UnityEngine.Object target, string propertyPath)
        {
            this.target = target;
            this.propertyPath = propertyPath;
        }

        public static implicit operator SDrivenProperty((UnityEngine.Object target, string propertyPath) property)
            => new SDrivenProperty(property.target, property.propertyPath);

        public bool Equals(SDrivenProperty other) => ReferenceEquals(target, other.target) && propertyPath == other.propertyPath;

        public override bool Equals(object obj) => obj is SDrivenProperty other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(target, propertyPath);

        public override string ToString() => $"{(target is null ? "null" : target.name)}.{propertyPath}";
    }
}
