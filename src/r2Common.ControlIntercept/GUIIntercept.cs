namespace Velneto.RISr2.r2Common.ControlIntercept
{
    public static class GUIIntercept
    {
        /// <summary>
        /// This library has no translation tables, so the text comes back as given.
        /// </summary>
        public static string ApplyTranslation(string text)
        {
            return text;
        }
    }
}
