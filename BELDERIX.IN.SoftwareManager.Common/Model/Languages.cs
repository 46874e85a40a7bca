using System.Collections.Generic;
using System.Xml;

namespace BELDERIX.IN.SoftwareManager.Common.Model
{
    /// <summary>
    /// The package languages activated in the config.xml.
    /// </summary>
    public class Languages
    {
        /// <summary>
        /// Gets the active languages in upper case.
        /// </summary>
        public List<string> ActiveLanguages { get; private set; } = new List<string>();

        /// <summary>
        /// Activates the languages of the &lt;language&gt; children of the languages node.
        /// </summary>
        /// <param name="xmlLanguagesNode">The XML languages node.</param>
        public void ActivateLanguages(XmlNode xmlLanguagesNode)
        {
            foreach (XmlNode language in xmlLanguagesNode.SelectNodes("language"))
            {
                this.ActiveLanguages.Add(language.InnerText.Trim().ToUpper());
            }
        }

        /// <summary>
        /// Gets the active languages as one string for the overview.
        /// </summary>
        public string GetActiveLanguagesString()
        {
            return string.Join(", ", this.ActiveLanguages);
        }
    }
}
