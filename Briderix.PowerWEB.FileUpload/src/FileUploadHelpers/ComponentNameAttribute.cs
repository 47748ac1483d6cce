/*
 * Attaches a name to a class; reading it means getting the attribute and calling ToString.
 */
using System;

namespace FileUploadHelpers
{
/// <summary>
/// Associates a class with a name, which is returned by ToString.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
internal class ComponentNameAttribute : Attribute
{
    private string componentName = "";
    public ComponentNameAttribute(string name)
    {
        // The name is stored as passed, so a null name makes ToString return null.
        this.componentName = name;
    }

    public override string ToString()
    {
        return this.componentName;
    }
}
}
