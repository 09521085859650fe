/*
 * Fallback provider that answers every key with the same fixed placeholder text.
 */
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Galtenor.Localization
{
	public class DummyStringsProvider : IStringsProvider
	{
		string IStringsProvider.GetResource(string key)
		{
			return "DummyString";
		}
	}
}
