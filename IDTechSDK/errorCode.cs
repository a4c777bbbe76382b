namespace IDTechSDK
{
    public static class errorCode
    {
        public static string getErrorString(RETURN_CODE code)
        {
            return code.ToString();
        }
    }
}
