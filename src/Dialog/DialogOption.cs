/*
 * One selectable reply. Id switches branch, Action "close" ends the conversation, and Required
 * gates visibility.
 */
namespace Dialog
{
    public class DialogOption
    {
        public string Text { get; set; }
        public string Required { get; set; }
        public string Id { get; set; }       
        public string Action { get; set; }        
        public string Condition { get; set; }
        public string Add { get; set; }
        public string Addnow { get; set; }
        public string Clear { get; set; }
        public bool Default { get; set; }
    }
}
