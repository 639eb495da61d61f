/*
 * Tags a class, one or more times and not inherited by subclasses, with model number strings.
 * Null, empty or whitespace-only values throw ArgumentException.
 */
using System;

namespace Fenreria.UI.Client.Views.DataSource
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public sealed class ModelNumberAttribute : Attribute
    {
        public string ModelNumber { get; set; }
        public ModelNumberAttribute(string modelNumber)
        {
            if (string.IsNullOrWhiteSpace(modelNumber))
            {
                throw new ArgumentException("Value cannot be null or whitespace.", nameof(modelNumber));
            }

            ModelNumber = modelNumber;
        }
    }
}
