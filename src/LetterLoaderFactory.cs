/*
 * Returns a new MassNotificationLetterLoader when the key's text equals the configured mass
 * notification type, and a new LetterLoader otherwise, including for a null key, whose text is
 * empty.
 */
using Velneto.RISr2.Configuration;
using Velneto.RISr2.r2Common.Utils;

namespace Velneto.RISr2.DocumentDistribution
{
    public static class LetterLoaderFactory
    {
        public static ILoader CreateLetterLoader(decimal? documentTypeKey)
        {
            string documentTypeCode = documentTypeKey.ToString();

            if (documentTypeCode == GUIConfiguration.getInstance().DocumentTypeMassNotificationLetter)
            {
                return new MassNotificationLetterLoader();
            }
        
            return new LetterLoader();

        }
    }
}
