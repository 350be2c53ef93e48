public static class StringExtensions
{
    /// <summary>
    /// Если строка будет равна "true" или "есть"
    /// Результатом будет "1"
    /// 
    /// Если строка будет равна "false" или "нет"
    /// Результатом будет "0"
    /// 
    /// Иначе возвращает исходную строку,
    /// а при forceValue — "0"
    /// </summary>
    /// <param name="str">Строка в которой надо произвести конвертацию</param>
    /// <returns>Цифровое представления Булевого выражения</returns>
    public static string ConvertBoolToNumeric(this string str, bool forceValue = false) //Конвектирует
    {
        // Matching is exact and case-sensitive. "True" or "Есть" fall through to default, and so
        // does null.
        switch (str)
        {
            case "true":
            case "есть":
                return "1";
            case "false":
            case "нет":
                return "0";
            default:
                // With forceValue, any unrecognised input, null included, becomes "0". Without it,
                // the input is returned unchanged.
                if(forceValue)
                {
                    return "0";
                }
                else
                {
                    return str;
                }
        }
    }

    /// <summary>
    /// Конвекртирует цифровое представление Булевого выражение 
    /// в алфавитное представления
    /// </summary>
    /// <param name="str">Строка</param>
    /// <returns>Возвращает алфавитное представления Булевого выражения</returns>
    public static string ConvertBoolToAlphabetic(this string str, bool forceValue = false)//Конвектирует
    {
        // Only exactly "1" and "0" are recognised. Any other input, including null, is returned
        // unchanged unless forceValue is set.
        switch (str)
        {
            case "1":
                return "true";
            case "0":
                return "false";
            default:
                if(forceValue)
                {
                    return "0";
                }
                else
                {
                    return str;
                }
        }
    }
}
