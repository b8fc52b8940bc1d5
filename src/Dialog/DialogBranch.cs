/*
 * One named dialog branch, gated by an optional Required game tag.
 */
namespace Dialog
{
    public class DialogBranch
    {
        public string Id { get; set; }
        public string Required { get; set; }
        public DialogLine[] Dialog { get; set; }
    }
}
