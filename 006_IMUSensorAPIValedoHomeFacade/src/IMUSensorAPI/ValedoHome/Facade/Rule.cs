namespace Belletro.IMUSensorAPI.ValedoHome.Facade {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.34234")]
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public class Rule {
        
        private string nameField;
        
        private string sensorField;
        
        private string planeField;
        
        private int mildValueField;
        
        private int mediumValueField;
        
        private int severeValueField;
        
        private string applyForDifficultyField;
        
        private static XmlSerializer serializer;
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                this.nameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string sensor {
            get {
                return this.sensorField;
            }
            set {
                this.sensorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string plane {
            get {
                return this.planeField;
            }
            set {
                this.planeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int mildValue {
            get {
                return this.mildValueField;
            }
            set {
                this.mildValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int mediumValue {
            get {
                return this.mediumValueField;
            }
            set {
                this.mediumValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public int severeValue {
            get {
                return this.severeValueField;
            }
            set {
                this.severeValueField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string applyForDifficulty {
            get {
                return this.applyForDifficultyField;
            }
            set {
                this.applyForDifficultyField = value;
            }
        }
        
        private static XmlSerializer Serializer {
            get {
                if ((serializer == null)) {
                    serializer = new XmlSerializer(typeof(Rule));
                }
                return serializer;
            }
        }
        
        public static bool Deserialize(string xml, out Rule obj) {
            obj = null;
            try {
                using (System.IO.StringReader stringReader = new System.IO.StringReader(xml)) {
                    obj = ((Rule)(Serializer.Deserialize(System.Xml.XmlReader.Create(stringReader))));
                }
                return true;
            }
            catch (System.Exception) {
                return false;
            }
        }
    }
}
