using System;

namespace LANNOLIX.Attributes
{
    /// <summary>
    /// Marks a field the inspector shows as required, with the given hint.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class RequiredDecoratorAttribute : Attribute
    {
        public string Hint { get; }

        public RequiredDecoratorAttribute(string hint)
        {
            Hint = hint;
        }
    }
}
