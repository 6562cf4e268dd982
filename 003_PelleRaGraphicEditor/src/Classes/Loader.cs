/*
 * Turns parsed namespace identifiers into menu description objects. LoadNamespaces sends each
 * namespace through LoadNamespace, which filters members with the caller's predicate and hands
 * functions, built-in types and function blocks to LoadFunction, LoadBuildInType and LoadBlock.
 * Each type name met in a signature is registered once in the namespace's Types list as a side
 * effect of loading. When LangCode is 6, function blocks also get a copy with EN and ENO pins, and
 * functions get a leading EN argument. Successive loads are kept in two properties: the newest
 * result, and a merge of earlier results that LoadNamespaces updates in a fixed order.
 */
using PelleRa.GraphicEditor.Classes.Menu;
using PelleRa.STComp05;
using System;
using System.Collections.Generic;
using System.Reflection;
namespace PelleRa.GraphicEditor.Classes
{
    public class Loader
    {
        /// <summary>
        /// Result of the most recent LoadNamespaces call; on the next call it becomes the input to
        /// the merge.
        /// </summary>
        public LoaderList LastLoadedNamespaces { get; private set; }
        /// <summary>
        /// Accumulates every earlier result except the newest and stays null until the second call.
        /// MergeNamespaces edits its NamespaceInfo objects in place.
        /// </summary>
        public LoaderList PreviousLoadedNamespaces { get; private set; }
        /// <summary>
        /// Every identifier must be an STNamespace, or the cast throws. The old
        /// LastLoadedNamespaces is folded into PreviousLoadedNamespaces before it is replaced.
        /// Trace: call 1 leaves Previous null, because it copies the still-null Last, and sets Last
        /// to list1. Call 2 sets Previous to list1 and Last to list2. Call 3 merges list2 into
        /// list1 and sets Last to list3.
        /// </summary>
        public LoaderList LoadNamespaces(List<STIdentifier> stIdentifiers, Predicate<STIdentifier> determinant, int LangCode)
        {
            LoaderList list = new LoaderList();
            foreach (STIdentifier stIdentifier in stIdentifiers)
            {
                list.Add(LoadNamespace((STNamespace)stIdentifier, determinant, LangCode));
            }
            // Null here means there is no merge target yet, so the prior result is adopted as it
            // is instead of being merged.
            if (this.PreviousLoadedNamespaces == null)
            {
                this.PreviousLoadedNamespaces = this.LastLoadedNamespaces;
            }
            else
            {
                // Merges the previous call's result; the new list is kept apart in
                // LastLoadedNamespaces.
                this.MergeNamespaces(this.PreviousLoadedNamespaces, this.LastLoadedNamespaces);
            }
            this.LastLoadedNamespaces = list;
            return list;
        }
        /// <summary>
        /// Folds nwNS into oldNS by namespace name. A namespace not yet in oldNS is appended by
        /// reference. Otherwise each of its four member lists is merged: an entry whose name
        /// already exists replaces the first old entry of that name in place, and an entry with a
        /// new name is appended. Null lists in nwNS are skipped, and missing lists in the old
        /// namespace are created first, so the newer load wins.
        /// </summary>
        private void MergeNamespaces(LoaderList oldNS, LoaderList nwNS)
        {
            foreach (NamespaceInfo nifo in nwNS)
            {
                // Only the first namespace with a matching Name is updated.
                NamespaceInfo namespaceInfo = oldNS.Find((NamespaceInfo x) => x.Name == nifo.Name);
                if (namespaceInfo != null)
                {
                    if (nifo.Types != null)
                    {
                        if (namespaceInfo.Types == null)
                        {
                            namespaceInfo.Types = new List<BuildInTypeInfo>();
                        }
                        foreach (BuildInTypeInfo ntpinfo in nifo.Types)
                        {
                            int type_index = namespaceInfo.Types.FindIndex((BuildInTypeInfo x) => x.Name == ntpinfo.Name);
                            if (type_index == -1)
                            {
                                namespaceInfo.Types.Add(ntpinfo);
                            }
                            else
                            {
                                // Writing back at the same index keeps the old list order while
                                // taking the newer definition.
                                namespaceInfo.Types[type_index] = ntpinfo;
                            }
                        }
                    }
                    if (nifo.Functions != null)
                    {
                        if (namespaceInfo.Functions == null)
                        {
                            namespaceInfo.Functions = new List<FunctionsInfo>();
                        }
                        foreach (FunctionsInfo funinfo in nifo.Functions)
                        {
                            int fun_index = namespaceInfo.Functions.FindIndex((FunctionsInfo x) => x.Name == funinfo.Name);
                            if (fun_index == -1)
                            {
                                namespaceInfo.Functions.Add(funinfo);
                            }
                            else
                            {
                                namespaceInfo.Functions[fun_index] = funinfo;
                            }
                        }
                    }
                    if (nifo.Blocks != null)
                    {
                        if (namespaceInfo.Blocks == null)
                        {
                            namespaceInfo.Blocks = new List<BlockInfo>();
                        }
                        foreach (BlockInfo blkinfo in nifo.Blocks)
                        {
                            int blk_index = namespaceInfo.Blocks.FindIndex((BlockInfo x) => x.Name == blkinfo.Name);
                            if (blk_index == -1)
                            {
                                namespaceInfo.Blocks.Add(blkinfo);
                            }
                            else
                            {
                                namespaceInfo.Blocks[blk_index] = blkinfo;
                            }
                        }
                    }
                    if (nifo.ENOBlocks != null)
                    {
                        // ENOBlocks starts null in NamespaceInfo, so it is created here when the
                        // old namespace never received an ENO block.
                        if (namespaceInfo.ENOBlocks == null)
                        {
                            namespaceInfo.ENOBlocks = new List<BlockInfo>();
                        }
                        foreach (BlockInfo blkinfo in nifo.ENOBlocks)
                        {
                            int blk_index = namespaceInfo.ENOBlocks.FindIndex((BlockInfo x) => x.Name == blkinfo.Name);
                            if (blk_index == -1)
                            {
                                namespaceInfo.ENOBlocks.Add(blkinfo);
                            }
                            else
                            {
                                namespaceInfo.ENOBlocks[blk_index] = blkinfo;
                            }
                        }
                    }
                }
                else
                {
                    // The new NamespaceInfo object itself joins oldNS, so later merges change the
                    // same object that earlier callers were handed.
                    oldNS.Add(nifo);
                }
            }
        }
        /// <summary>
        /// Builds one NamespaceInfo from an STNamespace. Only members for which determinant returns
        /// true are kept, and type categories the switch does not handle are ignored. Types used by
        /// functions and blocks are added to info.Types by their loaders.
        /// </summary>
        private NamespaceInfo LoadNamespace(STNamespace stNamespace, Predicate<STIdentifier> determinant, int LangCode)
        {
            NamespaceInfo info = new NamespaceInfo();
            // Replaces the "$DEFAULT." prefix with a display label; names without that prefix pass
            // through unchanged.
            info.Name = stNamespace.Nazwa.Replace("$DEFAULT.", "Standardowa - ");
            foreach (STIdentifier stIdentifier in stNamespace.Members)
            {
                if (determinant(stIdentifier))
                {
                    switch (stIdentifier.TypeCat)
                    {
                        case STTypeCat.tcInlineFunction:
                        case STTypeCat.tcUserFunction:
                        case STTypeCat.tcBuildInFunction:
                            // All three function categories are read through STFunNames, which
                            // holds the overload versions.
                            info.Functions.Add(this.LoadFunction((STFunNames)stIdentifier, info, LangCode));
                            break;
                        case STTypeCat.tcBuildInType:
                            {
                                BuildInTypeInfo type = this.LoadBuildInType((STBuildInType)stIdentifier);
                                // Check wether this type is already present in current namespace
                                if (info.Types.Exists(t => t.Name == type.Name))
                                {
                                    // Skipping here keeps one entry per type name, because
                                    // LoadFunction and LoadBlock may already have registered the
                                    // same name.
                                    break;
                                }
                                info.Types.Add(this.LoadBuildInType((STBuildInType)stIdentifier));
                                break;
                            }
                        case STTypeCat.tcFunctionBlock:
                            {
                                BlockInfo blk = this.LoadBlock((STFunctionBlock)stIdentifier, info);
                                // With LangCode 6 the ENO copy is always added, but the plain
                                // block is added only when bit 512 of BlockFlags is set. Other
                                // codes add only the plain block.
                                if (LangCode == 6)
                                {
                                    BlockInfo enoBlk = this.ExtendLDFunctionBlock(info, blk);
                                    if ((blk.BlockFlags & 512) != 0)
                                    {
                                        info.Blocks.Add(blk);
                                    }
                                    // Goes through the helper because the NamespaceInfo
                                    // constructor does not create ENOBlocks.
                                    info.AddENOBlockToNamespace(enoBlk);
                                }
                                else
                                {
                                    info.Blocks.Add(blk);
                                }
                                break;
                            }
                    }
                }
            }
            return info;
        }
        /// <summary>
        /// Builds a separate block for the LangCode 6 menu. Its name gets a trailing space, EN
        /// becomes the first input and ENO the first output. The original pins follow as new
        /// InputInfo and OutputInfo objects that share the original Type objects. FullName is not
        /// copied, so it falls back to the space-suffixed Name. The trailing space is also what
        /// makes BlockInfo.HasEnoAttribute report WithEN.
        /// </summary>
        private BlockInfo ExtendLDFunctionBlock(NamespaceInfo info, BlockInfo bi)
        {
            BlockInfo nbi = new BlockInfo();
            // Special for LD - space at the end of declaration to distinct from normal FB
            nbi.Name = bi.Name + " ";
            nbi.BlockFlags = bi.BlockFlags;
            InputInfo en = new InputInfo()
            {
                Name = "EN ",
                Comment = "Control input",
                Type = new BuildInTypeInfo("BOOL")
            };
            nbi.Inputs.Add(en);
            // BOOL is registered only when no type of that name exists, compared ignoring case. EN
            // and ENO share this one type object.
            if (!info.Types.Exists(x => x.Name.Equals("BOOL", StringComparison.CurrentCultureIgnoreCase)))
            {
                info.Types.Add(en.Type);
            }
            // Special for LD - space at the end also the name of output
            nbi.Outputs.Add(new OutputInfo()
            {
                Name = "ENO ",
                Comment = "Control output",
                Type = en.Type
            });
            foreach (InputInfo ii in bi.Inputs)
            {
                InputInfo nii = new InputInfo();
                nii.Comment = ii.Comment;
                nii.DefaultValue = ii.DefaultValue;
                nii.IsNegated = ii.IsNegated;
                nii.Name = ii.Name;
                nii.Type = ii.Type;
                nbi.Inputs.Add(nii);
            }
            foreach (OutputInfo oi in bi.Outputs)
            {
                OutputInfo noi = new OutputInfo();
                noi.Comment = oi.Comment;
                noi.Name = oi.Name;
                noi.Type = oi.Type;
                nbi.Outputs.Add(noi);
            }
            // Group names are copied into the new block's own list, so later edits to either
            // block's Groups stay separate.
            nbi.Groups.AddRange(bi.Groups);
            nbi.Comment = bi.Comment;
            nbi.Hidden = bi.Hidden;
            return nbi;
        }
        /// <summary>
        /// Collects pins from the block's STVariable members by checking visibility bits in the
        /// order 16, 32, 64. Bit 16 gives an input only, bit 32 an output only, and bit 64 both an
        /// input and an output with the same name. A variable with none of these bits only
        /// contributes its type. Example: visibility 48 has bit 16 set, so it becomes just an
        /// input. Every variable's type is registered in the namespace, whether or not the variable
        /// becomes a pin.
        /// </summary>
        private BlockInfo LoadBlock(STFunctionBlock block, NamespaceInfo namespaceInfo)
        {
            BlockInfo info = new BlockInfo()
            {
                Name = block.Nazwa,
                FullName = block.PNazwa,
                Comment = block.UserComment,
                BlockFlags = block.fbFunBlkParams
            };
            foreach (STVariable stVariable in block.Members.FindAll(m => m is STVariable))
            {
                var type = new BuildInTypeInfo(stVariable.VarTypeAsString);
                // Types are deduplicated by exact, case-sensitive name, so names that differ only
                // in case are stored separately.
                if (!namespaceInfo.Types.Exists(t => t.Name == type.Name))
                {
                    namespaceInfo.Types.Add(type);
                }
                if ((stVariable.VarVisibility & 16) != 0)
                {
                    InputInfo item = new InputInfo()
                    {
                        Name = stVariable.Nazwa,
                        Type = type,
                        Comment = stVariable.UserComment,
                        DefaultValue = stVariable.ConstValue,
                    };
                    info.Inputs.Add(item);
                    continue;
                }
                if ((stVariable.VarVisibility & 32) != 0)
                {
                    OutputInfo item2 = new OutputInfo()
                    {
                        Name = stVariable.Nazwa,
                        Type = type,
                        Comment = stVariable.UserComment
                    };
                    info.Outputs.Add(item2);
                    continue;
                }
                if ((stVariable.VarVisibility & 64) != 0)
                {
                    InputInfo item3 = new InputInfo()
                    {
                        Name = stVariable.Nazwa,
                        Type = type,
                        Comment = stVariable.UserComment,
                        DefaultValue = stVariable.ConstValue,
                    };
                    info.Inputs.Add(item3);
                    OutputInfo item4 = new OutputInfo()
                    {
                        Name = stVariable.Nazwa,
                        Type = type,
                        Comment = stVariable.UserComment
                    };
                    info.Outputs.Add(item4);
                }
            }
            // Group names are kept unique. Hidden becomes true if any membership has MaskID 1 and
            // is not reset inside the loop. A null Group falls back to the group for ID 0, while
            // an empty non-null Group leaves Groups empty.
            if (block.Group != null)
            {
                foreach (GroupMembership gm in block.Group)
                {
                    string name = GroupName.GetGroupName(gm.GroupID);
                    if (!info.Groups.Contains(name))
                    {
                        info.Groups.Add(name);
                    }
                    info.Hidden |= gm.MaskID == 1;
                }
            }
            else
            {
                info.Groups.Add(GroupName.GetGroupName(0));
                info.Hidden = false;
            }
            return info;
        }
        /// <summary>
        /// Produces one FunctionsInfo per function name, with one FunctionInfo per entry of the
        /// private fHashList dictionary, which is read by reflection. InvokeMember throws if the
        /// runtime type has no such field. If the field holds null or not that dictionary type, the
        /// result has no versions and, since the group default is skipped, no groups.
        /// </summary>
        private FunctionsInfo LoadFunction(STFunNames function, NamespaceInfo namespaceInfo, int langCode)
        {
            FunctionsInfo info = new FunctionsInfo()
            {
                Name = function.Nazwa,
                FullName = function.PNazwa,
                Comment = function.UserComment
            };
            Dictionary<string, STFunction> fHashList = function.GetType().InvokeMember("fHashList", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.GetField, null, function, null) as Dictionary<string, STFunction>;
            if (fHashList == null)
            {
                return info;
            }
            foreach (KeyValuePair<string, STFunction> fun in fHashList)
            {
                List<BuildInTypeInfo> types = new List<BuildInTypeInfo>();
                // Name is the shared function name, while FullName carries the version's own name.
                // VMCode uses BuildInVMCode for built-ins and the version name otherwise.
                FunctionInfo item = new FunctionInfo()
                {
                    FullName = fun.Value.PNazwa,
                    Name = function.Nazwa,
                    VMCode = (fun.Value is STBuildInFunc ? ((STBuildInFunc)fun.Value).BuildInVMCode : fun.Value.PNazwa),
                    Comment = fun.Value.UserComment,
                    Return = new BuildInTypeInfo(fun.Value.ReturnTypeAsString)
                };
                // types gathers the return, EN and argument types so they can be registered in the
                // namespace once the arguments are built.
                types.Add(item.Return);
                // With LangCode 6, EN is inserted as argument number 0, ahead of the real
                // arguments.
                if (langCode == 6)
                {
                    // Special for LD - space at the end to distinct from normal FB
                    ArgumentInfo en = new ArgumentInfo()
                    {
                        Name = "EN ",
                        Comment = "Control input",
                        Type = new BuildInTypeInfo("BOOL"),
                        Number = 0
                    };
                    item.Args.Add(en);
                    types.Add(en.Type);
                }
                int arg_nr = 1;
                // Unlike LoadBlock, this tests VarVisibility for equality with 16, so a variable
                // with any other bit set is not an argument. Numbering starts at 1, in member
                // order.
                foreach (STVariable stVariable in fun.Value.Members.FindAll(m => m is STVariable && ((STVariable)m).VarVisibility == 16))
                {
                    ArgumentInfo arg = new ArgumentInfo()
                    {
                        Name = stVariable.Nazwa,
                        Comment = stVariable.UserComment,
                        Type = new BuildInTypeInfo(stVariable.VarTypeAsString),
                        Number = arg_nr++
                    };
                    item.Args.Add(arg);
                    types.Add(arg.Type);
                }
                // For a variadic version, the last argument is marked with "*" and given Number
                // int.MaxValue. With arguments IN1 and IN2 the result is IN1 numbered 1 and IN2*
                // numbered int.MaxValue. With LangCode 6 and no real arguments, EN itself receives
                // the mark; the count check avoids indexing an empty list.
                if (fun.Value.MulitArg && item.Args.Count > 0)
                {
                    ArgumentInfo lst_arg = item.Args[item.Args.Count - 1];
                    lst_arg.Name += "*";
                    lst_arg.Number = int.MaxValue;
                }
                foreach (BuildInTypeInfo type in types)
                {
                    if (!namespaceInfo.Types.Exists(t => t.Name == type.Name))
                    {
                        namespaceInfo.Types.Add(type);
                    }
                }
                info.Versions.Add(item);
                // Groups and Hidden accumulate across all versions into the single FunctionsInfo.
                if (fun.Value.Group != null)
                {
                    foreach (GroupMembership gm in fun.Value.Group)
                    {
                        string name = GroupName.GetGroupName(gm.GroupID);
                        if (!info.Groups.Contains(name))
                        {
                            info.Groups.Add(name);
                        }
                        info.Hidden |= gm.MaskID == 1;
                    }
                }
            }
            // Applied after all versions, so the default group appears only when no version had
            // any membership.
            if (info.Groups.Count == 0)
            {
                info.Groups.Add(GroupName.GetGroupName(0));
                info.Hidden = false;
            }
            return info;
        }
        /// <summary>
        /// Creates a new type entry on each call, so two entries with the same name are distinct
        /// objects.
        /// </summary>
        private BuildInTypeInfo LoadBuildInType(STBuildInType type)
        {
            return new BuildInTypeInfo(type.Nazwa);
        }
    }
}
