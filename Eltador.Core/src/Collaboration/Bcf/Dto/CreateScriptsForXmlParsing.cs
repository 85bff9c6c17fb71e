using System;
using System.Diagnostics;
using System.Xml.Serialization;

namespace Eltador.Collaboration.Bcf.Dto
{
#pragma warning disable 108, 114, 0693
#region Classes

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
public class ClippingPlane {
        
        private Point locationField;

        private Direction directionField;

        public Point Location {
          get {
              return this.locationField;
          }
          set {
              this.locationField = value;
          }
      }

      public Direction Direction {
          get {
              return this.directionField;
          }
          set {
              this.directionField = value;
          }
      }
    }

  [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
  [System.SerializableAttribute()]
  [System.Diagnostics.DebuggerStepThroughAttribute()]
  [System.ComponentModel.DesignerCategoryAttribute("code")]
public class ComponentVisibility {
        
        private Component[] exceptionsField;
        
        private bool defaultVisibilityField;

        private bool defaultVisibilityFieldSpecified;

        [System.Xml.Serialization.XmlArrayItemAttribute(IsNullable = false)]
        public Component[] Exceptions {
                get {
                  return this.exceptionsField;
              }
              set {
                  this.exceptionsField = value;
              }
          }

          [System.Xml.Serialization.XmlAttributeAttribute()]
          public bool DefaultVisibility {
             get {
                 return this.defaultVisibilityField;
             }
             set {
                 this.defaultVisibilityField = value;
             }
         }

         [System.Xml.Serialization.XmlIgnoreAttribute()]
         public bool DefaultVisibilitySpecified {
            get {
                return this.defaultVisibilityFieldSpecified;
            }
            set {
                this.defaultVisibilityFieldSpecified = value;
            }
        }
    }
#endregion

#pragma warning restore 108, 114, 0693
}
