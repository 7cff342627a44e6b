namespace Phone.Net
{
    /// <summary>
    /// Строка списка наблюдателей в окне настроек (UserManager.WatcherUserList). Окно только
    /// создаёт, добавляет и удаляет строки; полей, которые кто-либо читает, у строки нет.
    /// </summary>
    public class WatcherUser
    {
    }
}
