namespace MSSDUtils
{
    public static class cConversions
    {
        /// <summary>
        /// The whole number a text holds, 0 when it holds none.
        /// </summary>
        public static int sysStringToInt(string sValor)
        {
            return int.TryParse(sValor, out int iValor) ? iValor : 0;
        }
    }
}
