/*
 * Connects the zoom control to the page designer and keeps its edited property values in the page
 * markup. Initialize accepts only the zoom control, stores it, gives it a reference back to this
 * designer, and registers the callback manager before base initialization runs. The control can
 * then call ApplyPropertyValue, which writes a property's value to the markup as an attribute, or
 * removes the attribute when the value adds nothing. NotifyComponentChanged tells the design host
 * that something changed.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design; 
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.WebControls;

namespace Briderix.PowerWEB.Installer {
  internal class ZoomDesigner : ControlDesigner {
    private DesignerVerbCollection verbs;

    public override void Initialize(System.ComponentModel.IComponent component) {
      if(!(component is Briderix.PowerWEB.Zoom.Zoom)) {
        throw new ArgumentException("Component must be a control.", "component");
      }
      zoom = (Briderix.PowerWEB.Zoom.Zoom)component;
      // The back reference is what lets the control reach ApplyPropertyValue and
      // NotifyComponentChanged.
      zoom.Designer = this;
      WebConfigRegistrar.RegisterCallbackManager(component);
      base.Initialize(component);
    }

    public override DesignerVerbCollection Verbs {
      get {
        if(verbs == null) {
          verbs = new DesignerVerbCollection();
        }
        return verbs;
      }
    }

    public override string GetDesignTimeHtml() {
      string html = base.GetDesignTimeHtml();
      return html;
    }

    protected override string GetErrorDesignTimeHtml(Exception e) {
      // Turning CRLF into <br> keeps each line of the exception text on its own line in the HTML
      // placeholder.
      return CreatePlaceHolderDesignTimeHtml(e.ToString().Replace("\r\n", "<br>"));
    }

    internal void NotifyComponentChanged() {
      try {
        // Passing null for the member and both values reports a change to the whole component; any
        // failure is shown in a message box instead of reaching the caller.
        RaiseComponentChanged(null, null, null);
      }
      catch(Exception ex) {
        MessageBox.Show(ex.ToString());
      }
    }

    internal void ApplyPropertyValue(string propertyName) {
      PropertyDescriptorCollection propDescs = TypeDescriptor.GetProperties(zoom);
      // The search is case-sensitive, so the name must match the property's declared case exactly.
      PropertyDescriptor propDesc = propDescs.Find(propertyName, false);
      PersistProperty(propDesc, zoom, propertyName);
    }

    private void PersistProperty(PropertyDescriptor property, Object component, String elementName) {
      Type propType = property.PropertyType;
      PropertyDescriptorCollection subProperties =
          TypeDescriptor.GetProperties(propType,
          new Attribute[] {PersistenceModeAttribute.Attribute,
          NotifyParentPropertyAttribute.Yes});
      
      // A type that has sub-properties marked for persistence and parent notification is not
      // written as a single attribute, so it is left untouched here.
      if(subProperties != null && subProperties.Count > 0) {
        return ;
      }

      object propValue = property.GetValue(component);
      string propValueStr = null;

      if(propValue != null) {
        if(property.PropertyType.IsEnum) {
          // The "G" format gives the member name, so BrowserType.Safari is written as "Safari".
          propValueStr = Enum.Format(property.PropertyType, propValue,"G");
        }
        else {
          TypeConverter propConverter = property.Converter;
          if(propConverter != null) {
            // Invariant-culture conversion keeps the markup text the same whatever the designer's
            // locale.
            propValueStr = propConverter.ConvertToInvariantString(null, propValue);
          } 
          else {
            propValueStr = propValue.ToString();
          }
        }
      }

      DefaultValueAttribute defaultValueAttr = (DefaultValueAttribute)
          property.Attributes[typeof(DefaultValueAttribute)];


      // An empty value against a non-empty default is written as a single space, so the attribute
      // stays and overrides the default. For example, a string property defaulting to "abc" but
      // set to "" is written as " ".
      if (propValue == null || propValueStr.Equals("")) {
        if (defaultValueAttr != null && defaultValueAttr.Value != null &&
            IsMeaningfulDefault(defaultValueAttr.Value, property.PropertyType)) {

          Behavior.SetAttribute(elementName, " ", true);
          return ;
        }
      }

      // The attribute is dropped when the value is null, empty, equal to its declared default, or
      // "NotSet", which matches members such as BrowserType.NotSet. Dropping it lets the default
      // apply again when the markup is loaded.
      if(propValue == null ||
          (defaultValueAttr != null && propValue.Equals(defaultValueAttr.Value))||
          propValueStr == null ||
          propValueStr.Length == 0 ||
          propValueStr.Equals("NotSet") ||
          (property.PropertyType.IsArray && propValueStr.Length == 0)) {
        Behavior.RemoveAttribute(elementName, true);
        return;
      }
      Behavior.SetAttribute(elementName, propValueStr, true);
    }

    private bool IsMeaningfulDefault(object propValue, Type propType) {
      // A default counts only if it is a non-empty string, Color, FontUnit or Unit; every other
      // type gives false.
      if (propType == typeof(string)) {
        return !propValue.Equals("");   
      } else if (propType == typeof(Color)) {
        return !((Color)propValue).IsEmpty;
      } else if (propType == typeof(FontUnit)) {
        return !((FontUnit)propValue).IsEmpty;   
      } else if (propType == typeof(Unit)) {
        return !propValue.Equals(Unit.Empty);   
      }          
      
      return false;
    }

    /// <summary>
    /// This flag is static, so all designer instances in the process share one value.
    /// </summary>
    internal static bool LicenseChecked = false;
    private Briderix.PowerWEB.Zoom.Zoom zoom = null;
  }
}
