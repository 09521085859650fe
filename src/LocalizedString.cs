/*
 * Serializable pair of a resource key and a style; Value and the implicit string conversion look
 * the key up through the shared LocaleManager and apply the style, while UnstyledValue skips the
 * style.
 */
using System;
using UnityEngine;

namespace Galtenor
{
	[Serializable]
	public struct LocalizedString
	{
		[SerializeField]
		private string key;

		[SerializeField]
		private LocalizedStringStyle style;

		public string Key { get { return key; } set { key = value; } }
		public LocalizedStringStyle Style { get { return style; } set { style = value; } }

		public string Value { get { return GetValueStyled(); } }
		public string UnstyledValue { get { return GetValue(); } }

		public static string ApplyStyle(LocalizedStringStyle style, string str)
		{
			switch (style)
			{
				case LocalizedStringStyle.Normal:
					return str;
				case LocalizedStringStyle.Uppercase:
					// ToUpper uses the current culture's casing rules.
					return str.ToUpper();
				default:
					// Any style value other than the two handled ones throws.
					throw new ArgumentOutOfRangeException("style");
			}
		}

		private string GetValue()
		{
			var val = Localization.LocaleManager.Instance.StringsProvider.GetResource(key);
			return val;
		}

		private string GetValueStyled()
		{
			var val = Localization.LocaleManager.Instance.StringsProvider.GetResource(key);
			return ApplyStyle(style, val);
		}

		public static implicit operator string(LocalizedString ls)
		{
			return ls.GetValueStyled();
		}
	}
}
