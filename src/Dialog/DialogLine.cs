/*
 * Data for one line of dialog, read from YAML, plus DisplayOptions that are filled in at run time.
 */
namespace Dialog
{    
    public class DialogLine
    {
        /// <summary>
        /// Block is true unless the YAML entry sets it otherwise.
        /// </summary>
        public DialogLine()
        {
            Block = true;
        }

        public string Line { get; set; }		
        public string Alt { get; set; }		
        public string Action { get; set; }		
        public string Object { get; set; }
        public string Required { get; set; }
        public string Clear { get; set; }
        public string Add { get; set; }
        public string Addnow { get; set; }
        public string Function { get; set; }
		public bool Block { get; set; }
        public bool Wait { get; set; }
        public DialogOption[] Options { get; set; }
        public DialogOption[] DisplayOptions { get; set; }
    }
}
