namespace Belletro.IMUSensorAPI.ValedoHome.Facade {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class MPI {
        
        private MPISmoothness smoothnessField;
        
        private MPIIsolation isolationField;
        
        private MPIAccuracy accuracyField;
        
        [System.Xml.Serialization.XmlElementAttribute()]
        public MPISmoothness Smoothness {
            get {
                return this.smoothnessField;
            }
            set {
                this.smoothnessField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute()]
        public MPIIsolation Isolation {
            get {
                return this.isolationField;
            }
            set {
                this.isolationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute()]
        public MPIAccuracy Accuracy {
            get {
                return this.accuracyField;
            }
            set {
                this.accuracyField = value;
            }
        }
    }
}
