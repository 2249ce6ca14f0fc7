namespace AMT_Info_Browser.Properties {
    
    // Mono saves a setting that holds its default value as an empty one, and reads it back so:
    // each setting is given its own value first, so that it is saved as it is.
    internal sealed partial class Settings {
        
        public override void Save() {
            foreach (global::System.Configuration.SettingsProperty property in this.Properties) {
                this[property.Name] = this[property.Name];
            }
            base.Save();
        }
    }
}
