namespace Phone.Net
{
    /// <summary>
    /// Провайдер web-регистрации: имя, адрес сервера выдачи настроек, логотип и учётная запись
    /// пользователя на этом сервере.
    /// </summary>
    public class Provider
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string LogoFile { get; set; }

        public string Web_login { get; set; }

        public string Web_password { get; set; }

        public Provider(string name, string url, string logofile, string web_login, string web_password)
        {
            Name = name;
            Url = url;
            LogoFile = logofile;
            Web_login = web_login;
            Web_password = web_password;
        }
    }
}
