/*
 * Converts dialog action text into a DialogAction. The first character is capitalised before
 * Enum.Parse, so lower-case text from the dialog data can match the enum names. Null, empty or
 * unmatched text returns DialogAction.None, because the ArgumentException from an unmatched name
 * is caught.
 */
using System;
using UnityEngine;

namespace Dialog
{
    public static class DialogUtils
    {
        public static DialogAction ParseAction(string actionString = null)
        {
            DialogAction action = DialogAction.None;
            if (!String.IsNullOrEmpty(actionString))
            {
                try
                {
                    action = (DialogAction)Enum.Parse(typeof(DialogAction), actionString.FirstCharToUpper());
                    if (action != DialogAction.None)
                    {
                        return action;
                    }
                }
                catch (ArgumentException)
                {
                    action = DialogAction.None;
                }
            }
            return action;
        }
    }
    
}
