/*
 * Supplies lists for XAML bindings. EnumListExtension returns every value of the enum type it was
 * given, or null for a non-enum type. KeyCollection.GetInsertKeys turns
 * MediaDivision.PopupParameterList into named KeyParameter rows.
 */
using System;
using System.Collections.Generic;
using System.Windows.Markup;
using Ralleria.VOCALOID.VMM;

namespace Ralleria.VOCALOID.VOCALOID5.MediaDiv
{
	/// <summary>
	/// <para>指定したEnum型の値コレクションを返すマークアップ拡張。</para>
	/// <para>{local:EnumList {x:Type MeanData}} で局所名 "local" を利用するプロジェクト内の MeanData の値コレクションを得る</para>
	/// </summary>
	public class EnumListExtension : MarkupExtension
	{
		private Type _enumType;

		public EnumListExtension(Type type)
		{
			_enumType = type;
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (!_enumType.IsEnum)
			{
				return null;
			}
			return (_enumType.GetEnumValues());
		}
	}

	public static class KeyCollection
	{
		public static List<KeyParameter> GetInsertKeys()
		{
			List<KeyParameter> param = new List<KeyParameter>();

			foreach (var pair in MediaDivision.PopupParameterList)
			{
				// Key.None is shown as "-". Other keys absent from PartKeyDictionary are skipped,
				// but a MajorCFlat separator row is still added.
				if (pair.Key == Key.None)
				{
					param.Add(new KeyParameter("-", (int)pair.Value));
				}
				else if(MediaDivision.PartKeyDictionary.ContainsKey(pair.Key))
				{
					param.Add(new KeyParameter(MediaDivision.PartKeyDictionary[pair.Key], (int)pair.Value));
				}

				if (pair.Key == Key.None || pair.Key == Key.MajorCFlat)
				{
					param.Add(new KeyParameter("Separator", 0));
				}
			}

			return param;
		}

		public class KeyParameter
		{
			public string Name { get; set; }
			/// <summary>
			/// Holds the popup parameter's value cast to int; separator rows use 0.
			/// </summary>
			public int Coef { get; set; }
			public KeyParameter(string name, int coef)
			{
				Name = name;
				Coef = coef;
			}
		}
	}
}
