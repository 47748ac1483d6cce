/*
 * Supplies a designer drop-down of control IDs found on the page being edited. GetStandardValues
 * clears the shared controlIds list, walks every component in the design container, recurses into
 * child controls to gather the distinct non-empty IDs of web controls, and then sorts them. Any
 * control whose type name contains the Briderix.PowerWEB.FileUpload namespace is left out, along with
 * everything beneath it. ConvertFrom adds typed-in strings to the same list, so they show until
 * the next GetStandardValues call rebuilds it.
 */
using System;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.Collections;


namespace FileUploadHelpers {
internal class ControlIdConverter : TypeConverter
{
    private ArrayList controlIds;

    public ControlIdConverter() {
        this.controlIds = new ArrayList();
    }

    private object[] GetControlIds(IContainer container) {
        ComponentCollection components = container.Components;
        // Only descendants of each top-level component are examined; the components themselves
        // never contribute an ID.
        foreach(IComponent component in components)
        {
           if (component is Control)
           {
               Control control = (Control)component;
               CollectControlIds(control); 
           }

        }
        this.controlIds.Sort(Comparer.Default);
        return this.controlIds.ToArray();
    }

    private void CollectControlIds(Control control) {
        if(this.IsFileUploadControl(control)) 
            return;

        foreach(Control child in control.Controls)
        {
            if(child is WebControl && !this.IsFileUploadControl(child))
            {
                // The Contains check keeps each ID once, so two controls sharing an ID give a
                // single entry.
                if(child.ID != null && child.ID != "" && !this.controlIds.Contains(child.ID))
                    this.controlIds.Add(child.ID);
            }
            if(!this.IsFileUploadControl(child)) 
                this.CollectControlIds(child);
        }
    }

    private bool IsFileUploadControl(Control c) {
        return c.GetType().FullName.IndexOf("Briderix.PowerWEB.FileUpload") >= 0;
    }

    public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context) {
        this.controlIds = new ArrayList();
        if(context != null && context.Container != null)
        {
            object[] os = this.GetControlIds(context.Container);
            if(os != null)
                return new TypeConverter.StandardValuesCollection(os);
        }

        // With no context or container, no list can be built, so null is returned.
        return null;
    }

    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) {
        if(sourceType == typeof(string)) 
            return true;
        return base.CanConvertFrom(context, sourceType);
    }

    public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value) {
        if(value.GetType() == typeof(string))
        {
            string s = (string)value;
            if(!this.controlIds.Contains(s))
            {
                this.controlIds.Add(s);
                this.controlIds.Sort();
            }

            return s;
        }
        return base.ConvertFrom(context, culture, value);
    }

    public override bool GetStandardValuesExclusive(ITypeDescriptorContext context) {
        // The list is not exclusive, so an ID that is not in it can still be typed, and it then
        // reaches ConvertFrom.
        return false;
    }

    public override bool GetStandardValuesSupported(ITypeDescriptorContext context) {
        return true;
    }

    public override bool GetPropertiesSupported(ITypeDescriptorContext context) {
        return true;
    }
}
}
