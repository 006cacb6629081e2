using System.Reflection;

namespace WeldaVia
{
    class AssemblyInfo
    {
        // アプリケーション名
        public static string AssemblyAppName
        {
            get
            {
                // アプリケーション名を利用するためProductを定義
                object[] attributes = Assembly.GetExecutingAssembly().
                                                    GetCustomAttributes(
                                                          typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0) 
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

    }
}
