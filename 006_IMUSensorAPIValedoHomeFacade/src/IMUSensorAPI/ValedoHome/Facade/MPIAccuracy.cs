namespace Belletro.IMUSensorAPI.ValedoHome.Facade {
    using System.Collections.Generic;
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public class MPIAccuracy {
        
        private List<MPIAccuracyScore> scoreField;
        
        [System.Xml.Serialization.XmlElementAttribute("Score")]
        public List<MPIAccuracyScore> Score {
            get {
                return this.scoreField;
            }
            set {
                this.scoreField = value;
            }
        }
    }
}
