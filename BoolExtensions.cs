public static class BoolExtensions
{

    /// <summary>
    /// Конвертирует Булевые выражение 
    /// в цифровое представление
    /// </summary>
    /// <param name="str">Булевое значение</param>
    /// <returns>Возвращает цифровое представления Булевого выражения</returns>
    public static string ConvertToNumericBool(this bool str)//Конвектирует
    {
        // A switch case label must be a constant, so true is named here.
        const bool trueValue = true;//Just to use ===
        switch(str)
        {
            case trueValue:
                return "1";
            // Only false reaches this branch, so it returns "0".
            default:
                return "0";
        }
    }

    /// <summary>
    /// Конвертирует Булевые выражение 
    /// в алфавитное представления
    /// </summary>
    /// <param name="str">Булевое значение</param>
    /// <returns>Возвращает алфавитное представления Булевого выражения</returns>
    public static string ConvertToAlphabeticBool(this bool str)//Конвектирует
    {
        const bool trueValue = true;//Just to use ===
        switch(str)
        {
            case trueValue:
                return "true";
            default:
                return "false";
        }
    }
}
