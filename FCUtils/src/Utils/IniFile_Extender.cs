using System;
using System.Collections.Generic;
using System.Text;

namespace Utils
{
	public static class IniFile_Extender
	{
		public static bool IsNullOrEmpty(this IniFile ini)
		{
			return ini == null || ini.IsEmpty();
		}

		// Возвращает пустой IniFile как это было бы при создании запросом ini.IsEmpty
		public static IniFile Cleared(this IniFile ini)
		{
			if (ini == null)
				ini = new IniFile();
			else
				ini.Clear();
			return ini;
		}

		// Получение пар строка-число Key пары это строка - номер значения. 
		// Удобно для извлечения из профиля последних файлов, каждая запись в котором 
		// ассоциирована с номером в списке последних файлов. Если указать уже существующий 
		// в параметре dict то он будет перезапомнен.
		public static Dictionary<string, int> Get_StringIntPairsDict(this IniFile ini,
																	 string section, string name,
																	 Dictionary<string, int> dict)
		{

			// Reuses the caller's dictionary when given, so the same instance comes back cleared
			// and refilled; only a null dict makes a new one.
			var retVal = dict ?? new Dictionary<string, int>();
			retVal.Clear(); // удаляем старое
							// Определяем, сколько осталось еще не распакованных элементов
			if (ini.EntryExists(section, name, -1))
			{
				// Pairs sit at alternating indexes: string at even nn, its number at nn+1, e.g.
				// "a.doc",3,"b.doc",1 gives {a.doc:3, b.doc:1}.
				int nn = 0;
				while (true) // нужно иметь возможность обработать ситуацию с пустой строкой
				{
					var str = ini.GetString(section, name, null, nn);
					var ni = ini.GetInt(section, name, -1, nn + 1);
					// The loop ends at the first missing string only; an empty string is a valid
					// key and is kept. A missing number after a string yields -1.
					if (str == null)
						break;
					// A repeated string overwrites the earlier number, so the last pair wins.
					retVal[str] = ni; // затем ассоциируем 
					nn += 2;
				}
			}
			return retVal;
		}

		public static void Set_StringIntPairsDict(this IniFile ini, string section, string name,
												  Dictionary<string, int> dict)
		{

			if (!dict.IsNullOrEmpty())
			{
				// Writes in dictionary enumeration order; an empty or null dict writes nothing and
				// leaves existing entries untouched.
				int nn = 0;
				foreach (var pair in dict)
				{
					ini.SetString(section, name, pair.Key, nn);
					ini.SetInt(section, name, pair.Value, nn + 1);
					nn += 2;
				}
			}
		}
		public static List<Tuple<string, int>> Get_StringIntPairsList(this IniFile ini,
																	string section, string name)
		{

			// Unlike the dictionary form, keeps duplicates and the stored order.
			var retVal = new List<Tuple<string, int>>();
			// Определяем, сколько осталось еще не распакованных элементов
			if (ini.EntryExists(section, name, -1))
			{
				int nn = 0;
				while (true) // нужно иметь возможность обработать ситуацию с пустой строкой
				{
					var str = ini.GetString(section, name, null, nn);
					var ni = ini.GetInt(section, name, -1, nn + 1);
					if (str == null)
						break;
					retVal.Add(new Tuple<string, int>(str, ni)); // затем ассоциируем 
					nn += 2;
				}
			}
			return retVal;
		}
	}
}
