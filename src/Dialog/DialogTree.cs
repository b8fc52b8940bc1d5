/*
 * Runs a branching conversation loaded from a YAML text asset. DialogAsset must be set before any
 * other call, since it builds the branch map that every method reads. GetNextLine steps through
 * the current branch and attaches the options to show; when no branch is active, it picks the
 * first one whose Required tag GameState holds. ProcessOption applies the player's choice by
 * switching or closing the branch. Only clearedIds and lineIndex are serialized, so after loading,
 * the next GetNextLine selects a branch again.
 */
using FullSerializer;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using YamlDotNet.Serialization;
using YamlDotNet.Serialization.NamingConventions;

namespace Dialog
{
    [Serializable]
    [fsObject(Processor = typeof(SerializableProcessor))]
    public class DialogTree : ISerializable
    {        
        [SerializeField] private List<string> clearedIds;
        [NonSerialized] private Dictionary<string, DialogBranch> branches;
        [NonSerialized] private string branchIndex;
        [SerializeField] private int lineIndex;

        /// <summary>
        /// Setting the asset replaces all earlier branches, and a duplicate branch Id makes
        /// Dictionary.Add throw.
        /// </summary>
        public UnityEngine.TextAsset DialogAsset
        {
            set
            {
                var input = new StringReader(value.text);
                var deserializer = new Deserializer(namingConvention: new CamelCaseNamingConvention());
                var yaml = deserializer.Deserialize<DialogBranch[]>(input);
                branches = new Dictionary<string, DialogBranch>();
                foreach (DialogBranch b in yaml)
                {                    
                    branches.Add(b.Id, b);
                }
            }
        }        	

        public DialogTree()
        {
            clearedIds = new List<string>();
        }

        public void OnSerializing()
        {
        }

        public void OnDeserialized()
        {
        }

        public bool HasBranch(string branch)
        {
            return branches.ContainsKey(branch);
        }

        public void ResetDialogBranch()
        {
            setDialogBranchIndex();
        }

        public void ProcessOption(DialogOption chosen)
        {            
            if (!string.IsNullOrEmpty(chosen.Id))
            {
                setDialogBranchIndex(chosen.Id);
            }
            // With the branch cleared, the next GetNextLine picks the first available branch
            // again.
            if (chosen.Action == "close") // end the convo here
            {                
                branchIndex = null;
            }
        }

        public DialogLine GetNextLine(string id = null)
        {            
            if (!string.IsNullOrEmpty(id))
            {
                setDialogBranchIndex(id);
                lineIndex = 0;
            }
            else if (string.IsNullOrEmpty(branchIndex))
            {
                setDialogBranchIndex();
                lineIndex = 0;
            }
            else if (lineIndex + 1 >= branches[branchIndex].Dialog.Length)
            {
                lineIndex = 0;
            }
            else
            {
                lineIndex ++;
            }
            if (!string.IsNullOrEmpty(branchIndex))
            {
                // line is the stored object, so the DisplayOptions written below stay on the
                // branch data for later calls.
                DialogLine line = branches[branchIndex].Dialog[lineIndex];
                    line.DisplayOptions = filterOptions(line.Options);
                if (line.Function == "random" && line.DisplayOptions.Length > 0)
                {
                    branches[branchIndex].Dialog[lineIndex].DisplayOptions = getRandomOption(line.DisplayOptions);
                }
                // if the dialog line has no available options, present default options
                else if (line.DisplayOptions == null || line.DisplayOptions.Length == 0)
                {
                    // A line with more lines after it gets a single default OK option with the
                    // action next. The final line gets Close and Repeat instead.
                    if (branches[branchIndex].Dialog.Length > lineIndex + 1)
                    {
                        branches[branchIndex].Dialog[lineIndex].DisplayOptions = getNextLineOptions();
                    }
                    else
                    {
                        branches[branchIndex].Dialog[lineIndex].DisplayOptions = getCloseLineOptions();
                    }
                }    
                return line;            
            }
            else
            {
                // No branch is available, so a placeholder line that only offers to close is
                // returned.
                return getDefaultLine();
            }
        }

        /// <summary>
        /// If id is set, set the dialog branch to that id
        /// Otherwise, go through the possible branches and find the first one that's
        /// available, or go to default dialog otherwise
        /// </summary>
        /// <param name="id">dialog branch id</param>
        private void setDialogBranchIndex(string id = null)
        {
            // Without an id, the first available branch in the dictionary's enumeration wins. If
            // no branch is available, branchIndex keeps its previous value.
            if (string.IsNullOrEmpty(id))
            {
                foreach (string branchId in branches.Keys)
                {
                    if (isDialogBranchAvailable(branches[branchId]))
                    {
                        branchIndex = branchId;
                        return;
                    }
                }
            }
            else
            {
                if (branches.ContainsKey(id) && isDialogBranchAvailable(branches[id]))
                {
                    branchIndex = id;
                    return;
                }
                // An unknown or unavailable id falls back to the search without an id.
                setDialogBranchIndex();
            }           
        }

        private DialogOption[] filterOptions(DialogOption[] options)
        {
            List<DialogOption> output = new List<DialogOption>();
            if (options != null)
            {
                foreach (DialogOption option in options)
                {
                    if (isOptionAvailable(option))
                    {
                        output.Add(option);
                    }
                }
            }
            // Null options yield an empty array, never null, which GetNextLine's Length checks
            // rely on.
            return output.ToArray();
        }

        private bool isOptionAvailable(DialogOption option)
        {
            return string.IsNullOrEmpty(option.Required) || GameState.instance.HasTag(option.Required);            
        }

        private bool isLineAvailable(DialogLine line)
        {
            return string.IsNullOrEmpty(line.Required) || GameState.instance.HasTag(line.Required);            
        }            

        private bool isDialogBranchAvailable(DialogBranch convo)
        {
            return string.IsNullOrEmpty(convo.Required) || GameState.instance.HasTag(convo.Required);
        }

        private DialogLine getDefaultLine()
        {
            DialogLine defaultLine = new DialogLine()
            {
                Line = "...",
                DisplayOptions = new DialogOption[1]
            };
            defaultLine.DisplayOptions[0] = getNewOption("Thanks, but I'll be going now", "close");
            return defaultLine;
        }

        private DialogOption[] getNextLineOptions()
        {
            DialogOption[] options = new DialogOption[]{getNewOption("OK", "next")};
            options[0].Default = true;
            return options;
        }

        private DialogOption[] getCloseLineOptions()
        {
            DialogOption[] options = new DialogOption[]
            {
                getNewOption("Close", "close"),
                null
            };
            options[1] = getNewOption("Repeat", "");
            // Repeat carries the current branch id, so choosing it makes ProcessOption select this
            // branch again.
            options[1].Id = branchIndex;
            return options;
        }

        private DialogOption[] getRandomOption(DialogOption[] options)
        {
            // Range with int arguments excludes the upper bound, so a three-option array yields
            // index 0, 1 or 2.
            return new DialogOption[] {options[UnityEngine.Random.Range(0, options.Length)]};
        }        

        private DialogOption getNewOption(string text, string action)
        {
            return new DialogOption()
            {
                Text = text,
                Action = action
            };
        }
    }
}
