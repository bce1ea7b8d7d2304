namespace Belletro.IMUSensorAPI.ValedoHome.Facade {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class MPISmoothness {
        
        private List<MPISmoothnessScore> scoreField;
        
        private string scoringSensorField;
        
        private int penaltyMildField;
        
        private int penaltyMediumField;
        
        private int penaltySevereField;
        
        [System.Xml.Serialization.XmlElementAttribute("Score")]
        public List<MPISmoothnessScore> Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string scoringSensor {
            get {
                return this.scoringSensorField;
            }
            set {
                this.scoringSensorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int penaltyMild {
            get {
                return this.penaltyMildField;
            }
            set {
                this.penaltyMildField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int penaltyMedium {
            get {
                return this.penaltyMediumField;
            }
            set {
                this.penaltyMediumField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int penaltySevere {
            get {
                return this.penaltySevereField;
            }
            set {
                this.penaltySevereField = value;
            }
        }
    }
}
