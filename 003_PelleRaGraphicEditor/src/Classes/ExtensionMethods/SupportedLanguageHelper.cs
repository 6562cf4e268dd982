/*
 * Returns a language enum's name with every "slIEC_" occurrence removed.
 */
using System;
using PelleRa.Public;

namespace PelleRa.GraphicEditor.Classes.ExtensionMethods
{
    public static class SupportedLanguageHelper
    {
	    public static string GetLanguageName(this SupportedLanguage languageEnum)
	    {
			return languageEnum.ToString().Replace("slIEC_", string.Empty);
	    }
	}
}
