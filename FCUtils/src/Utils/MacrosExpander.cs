using System;
using System.Linq;
using System.Text;

namespace Utils
{
    public class MacrosExpander
    {
        #region Methods

        /* Восстановление пути по шаблону
            {macro} - макрос. Если макрос неизвестен, то вместо него будет вставлено исходное значение
            (param) после макроса - параметр 
            *macro - признак пути
            пример: {SrcFileFullPath(1)} - "C:" для входного файла пути {srcfilefullpath}
         */
        public Func<string, string, string> OnMacro; // выполняет макрос, возвращает null - если макрос неизвестен
        /// <summary>
        /// Returns null for an empty template or when no handler is set, before any parsing.
        /// </summary>
        public string Expand(string template, string defValue = null)
        {
            if (template.IsNullOrEmpty() || OnMacro == null)
                return null;
            var str = new StringBuilder();
            try
            {
                for (int i = 0; i < template.Length; ++i)
                {
                    // Text outside brackets is copied character by character; a lone closing
                    // bracket is copied as is.
                    if (template[i] != LeftBracket) // если не макрос
                        str.Append(template[i]); // добавляем к строке
                    else // это m имя макроса
                    {
                        int start = i + 1;
                        // Counts nested opening brackets so that "{a{b}c}" ends at the last
                        // bracket and passes "a{b}c" whole to the handler.
                        int nextleftbracket = 0, j;
                        for (j = start; j < template.Length; ++j) // ищем кончание макроса
                        {
                            if (template[j] == LeftBracket) // это в тексте макроса
                                ++nextleftbracket;
                            else if (template[j] == RightBracket) // возможен конец - ищем вложенные открывающие скобки
                            {
                                if (nextleftbracket > 0) // это в тексте макроса
                                    --nextleftbracket;
                                else // это конец
                                {
                                    string param = null;
                                    var macrostr = template.Substring(start, j - start);
                                    // A parameter is split off only when the macro ends with ')':
                                    // "SrcFileDate(yyyy)" gives name "SrcFileDate" and param
                                    // "yyyy". The first '(' is used, so "(a)(b)" gives param
                                    // "a)(b".
                                    if (macrostr.Last() == ')') // определяем параметр, разделенный круглыми скобками
                                    {
                                        int bdpos = macrostr.IndexOf('(');
                                        if (bdpos != -1)
                                        {
                                            // Length minus bdpos minus 2 drops the opening and
                                            // closing parentheses; "()" yields an empty param.
                                            param = macrostr.Substring(bdpos + 1, macrostr.Length - bdpos - 2);
                                            macrostr = macrostr.Substring(0, bdpos);
                                        }
                                    }
                                    var value = OnMacro(macrostr,param);
                                    // An unknown macro is copied back with its brackets, e.g.
                                    // "{foo}" stays "{foo}".
                                    if (value == null) // не получилось, отсюда нужно вернуть незамененный макрос
                                        str.Append(template.Substring(start - 1, j - start + 2));
                                    else
                                        str.Append(value);
                                    // -1 marks the macro as closed so the unclosed-tail check
                                    // below skips it.
                                    start = -1; // это не подстрока
                                    break;
                                }
                            }
                        }
                        // After a closed macro the outer ++i resumes just past its closing
                        // bracket; when none was found j equals the length and the loop ends.
                        i = j;
                        // An unclosed macro keeps its text without the opening bracket: "ab{cd"
                        // gives "abcd".
                        if (i == template.Length && start > 0) // незакрытый макрос
                            str.Append(template.Substring(start));
                    }
                }
            }
            catch
            {
                // Any exception, including one from the handler or an empty "{}", discards the
                // partial result and returns defValue, or the template when defValue is null.
                return defValue ?? template;
            }
            return str.ToString();
        }
        #endregion
        /// <summary>
        /// Both brackets can be changed; the parser assumes they differ from each other and from
        /// '(' and ')'.
        /// </summary>
        public char LeftBracket { get; set; }= '{';
        public char RightBracket { get; set;} = '}';
    }
}
