// Stand-in for I2 Localization's ScriptLocalization (I2.Loc): a term's text in the current language,
// or an empty string for a term the data file does not hold.
namespace I2.Loc
{
    public static class ScriptLocalization
    {
        public static string Get(string term)
        {
            return LocalizationManager.Translate(term);
        }
    }
}
