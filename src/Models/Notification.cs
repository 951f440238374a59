/*
 * A title and a message: the text of one notification.
 */
namespace belvaLio.Models
{
    public class Notification
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }
}
