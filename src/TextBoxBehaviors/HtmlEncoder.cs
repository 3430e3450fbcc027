/*
 * Encodes text for HTML, turning characters such as < and & into entities.
 */
using System.Net;

namespace TextBoxBehaviors
{
    public static class HtmlEncoder
    {
        public static string EncodeHtml(string text)
        {
            return WebUtility.HtmlEncode(text);
        }
    }
}
