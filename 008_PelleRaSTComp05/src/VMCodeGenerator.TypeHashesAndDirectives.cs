/*
 * Computes memory sizes and type hashes for user types and POUs, then rewrites pseudo-instruction
 * directives in generated VM code into real instructions. AllocateLocallyType chooses an
 * allocation routine for each kind of type. It returns 0 when finished, 1 when it must be retried
 * after its dependencies are sized, and any other value on error. Once a type is sized, one of the
 * ComputeHashNumFor* methods turns its name, member offsets and member descriptors into a 64-bit
 * value through EstimateInternalTypeGuid. ExpandDirectives walks every code list and uses
 * UnfoldDirective to replace each directive in place, so the types it refers to must already be
 * sized.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
//using PelleRa.STParserServices;

namespace PelleRa.STComp05
{
    public partial class VMCodeGenerator
    {
        #region Private/internal methods of VMCodeGenerator class
        /// <summary>
        /// Sizes one type or POU and records the outcome. A result of 0 marks the item calculated
        /// and removes it from UndefinedPOUs. A result of 1 leaves it pending so a later pass can
        /// retry it. Any other result from the allocators is reported as E053. The early returns of
        /// 3 for failed casts report their own error and skip the closing switch, so the item keeps
        /// its status and stays in UndefinedPOUs.
        /// </summary>
        private int AllocateLocallyType(STParser.ParserArguments arg, STIdentifier item, VMMemoryAllocator loc_map, List<STIdentifier> UndefinedPOUs)
        {
            int retVar = -1;
            switch (item.TypeCat)
            {
                case STTypeCat.tcStructType:
                    {
                        STStructType st = item as STStructType;
                        // The allocator is reset before every allocation that uses loc_map, so
                        // nothing left by the previously sized type reaches this one.
                        loc_map.CleanInstance();
                        // Structures pass their own Aligned setting rather than the global
                        // alignment option. They are hashed only when allocation completes,
                        // because the hash reads member offsets.
                        retVar = AllocateLocalVars(st, arg, loc_map, UndefinedPOUs, st.Aligned);
                        if (retVar == 0)
                        {
                            ComputeHashNumForStruct(arg, st);
                        }
                        break;
                    }
                case STTypeCat.tcFunctionBlock:
                    {
                        STFunctionBlock fb = item as STFunctionBlock;
                        if (fb == null)
                        {
                            arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E00C, item.PNazwa));
                            return 3;
                        }
                        loc_map.CleanInstance();
                        STVariable addedUid = null;
                        // Bit 64 of fbFunBlkParams selects the hardware-parameter layout. Members
                        // are aligned to hwParam.NamedVariablesAlign, and the total size is padded
                        // further after allocation.
                        if (CPD_Objs.HasBitSet(fb.fbFunBlkParams, 64))
                        {
                            // With bit 128 also set, a synthetic "UID" variable is added as the
                            // block's first member before allocation.
                            if (CPD_Objs.HasBitSet(fb.fbFunBlkParams, 128))
                            {
                                STVariable uid = new STVariable();
                                uid.Nazwa = "UID";
                                // UID is a BYTE when the named-variable alignment is 1, and a WORD
                                // for any other alignment.
                                uid.VarTypeAsString = fb.hwParam.NamedVariablesAlign == 1 ? "BYTE" : "WORD";
                                int uidScope;
                                // The type name is resolved against built-in types only. A missing
                                // type is a hard error that returns 3 before anything is inserted
                                // into Members.
                                uid.VarType = arg.GlobalRoot.QueryGlobalNameType(uid.VarTypeAsString, out uidScope, STTypeCat.tcBuildInType) as STAbstractType;
                                if (uid.VarType == null)
                                {
                                    arg.Errors.ReportStandardError(fb.fSrcLineOffset, STStandardErrors.seGlobalNameError, uid.VarTypeAsString);
                                    return 3;
                                }
                                // The name is taken back from the resolved type, so the variable
                                // carries the type's own spelling.
                                uid.VarTypeAsString = uid.VarType.PNazwa;
                                uid.fAllocSize = uid.VarType.fAllocSize;
                                uid.fSourceCodeInfo = fb.fSourceCodeInfo;
                                uid.fSrcLineOffset = fb.fSrcLineOffset;
                                // Inserting at index 0 places UID ahead of the declared members,
                                // so both the allocator and the hash loop reach it first.
                                fb.Members.Insert(0, uid);
                                addedUid = uid;
                            }
                            retVar = AllocateLocalVarsEx(fb, arg, loc_map, UndefinedPOUs, true, fb.hwParam.NamedVariablesAlign);
                            // When allocation is unfinished the block will be retried later.
                            // Removing UID now keeps the retry from inserting a second one.
                            if (retVar == 1 && addedUid != null)
                            {
                                fb.Members.Remove(addedUid);
                            }
                        }
                        else
                        {
                            bool adjAlign;
                            // Alignment to item size is turned off when all three low bits (mask
                            // 7) are set or when bit 256 is set. Otherwise the global
                            // AlignLocalVarsToMultItSize option decides.
                            if (CPD_Objs.HasAllBitSet(fb.fbFunBlkParams, 7)
                                || CPD_Objs.HasAllBitSet(fb.fbFunBlkParams, 256))
                            {
                                adjAlign = false;
                            }
                            else
                            {
                                adjAlign = arg.AlignLocalVarsToMultItSize;
                            }
                            retVar = AllocateLocalVars(fb, arg, loc_map, UndefinedPOUs, adjAlign);
                        }
                        if (retVar == 0)
                        {
                            if (CPD_Objs.HasBitSet(fb.fbFunBlkParams, 64))
                            {
                                int rem;
                                // Rounds the size up to a multiple of NamedVariablesAlign, which
                                // must be non-zero or Math.DivRem throws. For example, size 13
                                // with align 4 gives quot 3 and rem 1, so quot becomes 4 and the
                                // size 16.
                                int quot = Math.DivRem(fb.fAllocSize, fb.hwParam.NamedVariablesAlign, out rem);
                                if (rem != 0)
                                {
                                    quot++;
                                    fb.fAllocSize = quot * fb.hwParam.NamedVariablesAlign;
                                }
                                // ExtraAllocBytes is added after the first rounding, and the sum
                                // is rounded again. For example, 16 + 6 = 22 is rounded up to 24
                                // with align 4.
                                fb.fAllocSize = fb.fAllocSize + fb.hwParam.ExtraAllocBytes;
                                quot = Math.DivRem(fb.fAllocSize, fb.hwParam.NamedVariablesAlign, out rem);
                                if (rem != 0)
                                {
                                    quot++;
                                    fb.fAllocSize = quot * fb.hwParam.NamedVariablesAlign;
                                }
                                // A non-zero WholeSizeAllocBytes acts as a minimum size. With 32,
                                // a computed 24 grows to 32. A computed 40 stays 40 and raises
                                // warning W013.
                                if (fb.hwParam.WholeSizeAllocBytes != 0)
                                {
                                    if (fb.fAllocSize > fb.hwParam.WholeSizeAllocBytes)
                                    {
                                        arg.Errors.ReportWarning(fb.fSrcLineOffset, String.Format(Messages.Generator_W013, fb.PNazwa, fb.fAllocSize, fb.hwParam.WholeSizeAllocBytes));
                                    }
                                    fb.fAllocSize = Math.Max(fb.fAllocSize, fb.hwParam.WholeSizeAllocBytes);
                                }
                            }
                            // The hash is built only after allocation succeeds, because it
                            // includes every member's offset.
                            ComputeHashNumForFunctionBlock(arg, fb);
                        }
                        break;
                    }
                case STTypeCat.tcArrayType:
                    {
                        STArrayType ar = item as STArrayType;
                        // There are two array paths. If the array is not yet calculated, its size
                        // is derived from its element type. If it is already calculated, the
                        // stored size is checked against the derived one.
                        if (!CPD_Objs.HasBitSet((int)(ar.fAllocated), (int)(AllocStatus.asCalculated)))
                        {
                            // The element type has no final size yet, so the array returns 1 and
                            // waits for a later pass.
                            if (!CPD_Objs.HasBitSet((int)(ar.TypeOf.fAllocated), (int)(AllocStatus.asCalculated)))
                            {
                                retVar = 1;
                            }
                            else
                            {
                                retVar = 0;
                                int baseTypeSize = ar.TypeOf.fAllocSize;
                                if (CPD_Objs.HasRequiedType(ar.TypeOf.TypeCat, STTypeCat.tcFunctionBlock))
                                {
                                    // Function-block elements have their size passed through
                                    // STUtils.AdjustAlignTo8 when OtherFlags bit 16 is set or bit
                                    // 8 is clear.
                                    if (CPD_Objs.HasBitSet(arg.OtherFlags, 16) || !CPD_Objs.HasBitSet(arg.OtherFlags, 8))
                                    {
                                        baseTypeSize = STUtils.AdjustAlignTo8(baseTypeSize);
                                    }
                                }
                                // The total byte size is the element count from GetTotalElements
                                // multiplied by the per-element size.
                                ar.fAllocSize = ar.GetTotalElements() * baseTypeSize;
                            }
                        }
                        else
                        {
                            retVar = 0;
                            int baseTypeSize = ar.TypeOf.fAllocSize;
                            if (CPD_Objs.HasRequiedType(ar.TypeOf.TypeCat, STTypeCat.tcFunctionBlock))
                            {
                                if (CPD_Objs.HasBitSet(arg.OtherFlags, 16) || !CPD_Objs.HasBitSet(arg.OtherFlags, 8))
                                {
                                    baseTypeSize = STUtils.AdjustAlignTo8(baseTypeSize);
                                }
                            }
                            int resSize = ar.GetTotalElements() * baseTypeSize;
                            // If the derived size differs from the stored one, warning W017 is
                            // raised. The larger of the two is kept, so a stored size is never
                            // reduced.
                            if (resSize != ar.fAllocSize)
                            {
                                arg.Errors.ReportWarning(ar.fSrcLineOffset, String.Format(Messages.Generator_W017, ar.PNazwa, ar.TypeOf.PNazwa));
                            }
                            ar.fAllocSize = Math.Max(resSize, ar.fAllocSize);
                        }
                        if (retVar == 0)
                        {
                            ComputeHashNumForArray(arg, ar);
                        }
                        break;
                    }
                case STTypeCat.tcUserFunction:
                    {
                        // An STFunNames entry allocates nothing itself. It copies the status and
                        // size of its first user function and is finished only when that function
                        // is.
                        STFunNames fn2 = item as STFunNames;
                        if (fn2 != null)
                        {
                            STFunction fnFirst = fn2.ReturnFirstUserFunction();
                            fn2.fAllocated = fnFirst.fAllocated;
                            fn2.fAllocSize = fnFirst.fAllocSize;
                            if (CPD_Objs.HasBitSet((int)(fn2.fAllocated), (int)(AllocStatus.asCalculated)))
                            {
                                retVar = 0;
                            }
                            else
                            {
                                retVar = 1;
                            }
                        }
                        else
                        {
                            // A plain STFunction is allocated like other POUs, using the global
                            // alignment option.
                            STFunction fn = item as STFunction;
                            if (fn == null)
                            {
                                arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E007, item.PNazwa));
                                return 3;
                            }
                            loc_map.CleanInstance();
                            retVar = AllocateLocalVars(fn, arg, loc_map, UndefinedPOUs, arg.AlignLocalVarsToMultItSize);
                            if (retVar == 0)
                            {
                                ComputeHashNumForFunction(arg, fn);
                                // fn2 is null on this path, so the matching STFunNames entry is
                                // looked up by the function's name. It is then given the
                                // function's descriptor value, so both share one hash.
                                if (fn2 == null)
                                {
                                    int tmp;
                                    fn2 = arg.GlobalRoot.QueryGlobalNameType(item.PNazwa, out tmp, STTypeCat.tcUserFunction) as STFunNames;
                                }
                                if (fn2 != null)
                                {
                                    fn2.UpdateTypeDescriptor(fn.GetTypeDescriptor().value);
                                }
                            }
                        }
                        break;
                    }
                case STTypeCat.tcProgram:
                    {
                        STProgram pr = item as STProgram;
                        if (pr == null)
                        {
                            arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E011, item.PNazwa));
                            return 3;
                        }
                        // When the generator needs external access, the program is flagged
                        // fIdfMemCopyRtExtWithDiscr. Its variables are then laid out by
                        // AllocateProgramVarsWithDiscr, which does not take loc_map.
                        if (CPD_Objs.HasBitSet(VMCodeGenFlags, (int)(VMGenFlags.fVmGenFlagExtAccNeeded)))
                        {
                            CPD_Objs.SetBitSet(ref pr.Flags, true, (int)(STIdentifierFlagsEnum.fIdfMemCopyRtExtWithDiscr));

                            retVar = AllocateProgramVarsWithDiscr(pr, arg, UndefinedPOUs, arg.AlignLocalVarsToMultItSize);
                        }
                        else
                        {
                            loc_map.CleanInstance();
                            retVar = AllocateLocalVars(pr, arg, loc_map, UndefinedPOUs, arg.AlignLocalVarsToMultItSize);
                        }
                        if (retVar == 0)
                        {
                            ComputeHashNumForProgram(arg, pr);
                        }                            
                        break;
                    }
                // String types need no layout work here and always count as finished.
                case STTypeCat.tcStringType:
                    {
                        retVar = 0;
                        break;
                    }
                default:
                    {
                        // Any other category cannot be sized locally, so it throws
                        // NotImplementedException instead of returning a code.
                        throw (new NotImplementedException("Not implemented allocate locally type with case: " + STUtils.STTypeCatToString(item.TypeCat)));
                    }
            }
            // Maps the result code to bookkeeping: 0 means finished, 1 means retry later, and
            // anything else means error.
            switch (retVar)
            {
                case 0:
                    {
                        //  finished sucessfully
                        if (item.fAllocated == 0 || item.fAllocated == AllocStatus.asDefferedCalculationDynamic)
                        {
                            item.fAllocated |= AllocStatus.asCalculated;
                        }
                        // Only the first occurrence of the item is removed from the pending list.
                        int retVal = UndefinedPOUs.IndexOf(item);
                        if (retVal != -1)
                            UndefinedPOUs.RemoveAt(retVal);
                        break;
                    }
                case 1:
                    {
                        //  unfinished
                        break;
                    }
                // Any code other than 0 or 1 reaching this point came from an allocator, and is
                // reported against the item's source line as E053.
                default:
                    {
                        //  error
                        arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E053, item.PNazwa));
                        break;
                    }
            }
            return retVar;
        }

        /// <summary>
        /// Recomputes the hash of an already sized type. The hash methods call it when a member's
        /// type is allocated but still has no calculated descriptor. It returns -1 after hashing a
        /// struct, function block, array, function or program, 0 for strings, and 3 when a cast
        /// fails.
        /// </summary>
        private int ComputeHashNumForType(STParser.ParserArguments arg, STIdentifier item)
        {
            int retVar = -1;
            switch (item.TypeCat)
            {
                case STTypeCat.tcStructType:
                    {
                        STStructType st = item as STStructType;
                        ComputeHashNumForStruct(arg, st);
                        break;
                    }
                case STTypeCat.tcFunctionBlock:
                    {
                        STFunctionBlock fb = item as STFunctionBlock;
                        if (fb == null)
                        {
                            arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E00C, item.PNazwa));
                            return 3;
                        }
                        ComputeHashNumForFunctionBlock(arg, fb);
                        break;
                    }
                case STTypeCat.tcArrayType:
                    {
                        STArrayType ar = item as STArrayType;
                        ComputeHashNumForArray(arg, ar);
                        break;
                    }
                case STTypeCat.tcUserFunction:
                    {
                        STFunNames fn2 = item as STFunNames;
                        if (fn2 != null)
                        {
                            // For an STFunNames entry, the hash is computed on its first user
                            // function instead.
                            item = fn2.ReturnFirstUserFunction();
                        }
                        STFunction fn = item as STFunction;
                        if (fn == null)
                        {
                            arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E007, item.PNazwa));
                            return 3;
                        }
                        ComputeHashNumForFunction(arg, fn);
                        break;
                    }
                case STTypeCat.tcProgram:
                    {
                        STProgram pr = item as STProgram;
                        if (pr == null)
                        {
                            arg.Errors.ReportError(item.fSrcLineOffset, String.Format(Messages.Generator_E011, item.PNazwa));
                            return 3;
                        }
                        ComputeHashNumForProgram(arg, pr);
                        break;
                    }
                case STTypeCat.tcStringType:
                    {
                        retVar = 0;
                        break;
                    }
                default:
                    {
                        throw (new NotImplementedException("Not implemented ComputeHashNumForType with case: " + STUtils.STTypeCatToString(item.TypeCat)));
                    }
            }
            return retVar;
        }

        /// <summary>
        /// Builds the text that is hashed for a program: its name, a backslash, then for each
        /// variable member its name, '&amp;', its offset and its type descriptor value. Members
        /// that are not STVariable are skipped.
        /// </summary>
        private void ComputeHashNumForProgram(STParser.ParserArguments arg, STProgram pr)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            // A StreamWriter opened with Encoding.UTF8 writes a byte-order mark first. Every hash
            // stream therefore starts with the same preamble.
            System.IO.StreamWriter wrt = new System.IO.StreamWriter(mem, Encoding.UTF8);
            wrt.Write(pr.PNazwa);
            // Each kind of type uses its own separator characters: '\' and '&' for programs, '/'
            // and ';' for function blocks, '%' and '@' for functions, ';' and ',' for structures.
            // Different kinds with the same name and layout therefore produce different text.
            wrt.Write('\\');
            foreach (STIdentifier iIdf in pr.Members)
            {
                STVariable ste = iIdf as STVariable;
                if (ste != null)
                {
                    wrt.Write(ste.Nazwa);
                    wrt.Write('&');
                    // Numbers are written as decimal text, in the order they appear in Members.
                    wrt.Write(ste.fMemLocale.OffsetVaue);
                    STTypeDescriptor desdt = ste.VarType.GetTypeDescriptor();
                    // A member whose type descriptor is not yet calculated is hashed on demand if
                    // its type is already allocated. If the type is not allocated either, an
                    // exception is thrown, so the types of all members must be sized first.
                    if (!CPD_Objs.HasBitSet((int)(desdt.status), (int)(AllocStatus.asCalculated)))
                    {
                        if (CPD_Objs.HasBitSet((int)(ste.VarType.fAllocated), (int)(AllocStatus.asCalculated)))
                        {
                            ComputeHashNumForType(arg, ste.VarType);
                            desdt = ste.VarType.GetTypeDescriptor();
                        }
                        else
                        {
                            throw (new NotImplementedException("Type descriptor should be calculated on base type: " + ste.VarType.PNazwa));
                        }
                    }
                    wrt.Write(desdt.value);
                }
            }
            // The writer buffers its output. Without this Flush the MemoryStream could be empty or
            // incomplete when it is hashed.
            wrt.Flush();
            // The stream is rewound so the hash reads it from the first byte.
            mem.Seek(0, SeekOrigin.Begin);
            long guid = this.EstimateInternalTypeGuid(mem);
            // The resulting value becomes the program's type descriptor, which other hashes read
            // back through GetTypeDescriptor.
            pr.UpdateTypeDescriptor(guid);
        }

        /// <summary>
        /// Builds the function-block hash the same way as the program hash, with '/' after the name
        /// and ';' before each offset. The UID member inserted during allocation is included,
        /// because it is a member variable.
        /// </summary>
        private void ComputeHashNumForFunctionBlock(STParser.ParserArguments arg, STFunctionBlock fb)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            System.IO.StreamWriter wrt = new System.IO.StreamWriter(mem, Encoding.UTF8);
            wrt.Write(fb.PNazwa);
            wrt.Write('/');
            foreach (STIdentifier iIdf in fb.Members)
            {
                STVariable ste = iIdf as STVariable;
                if (ste != null)
                {
                    wrt.Write(ste.Nazwa);
                    wrt.Write(';');
                    wrt.Write(ste.fMemLocale.OffsetVaue);
                    STTypeDescriptor desdt = ste.VarType.GetTypeDescriptor();
                    if (!CPD_Objs.HasBitSet((int)(desdt.status), (int)(AllocStatus.asCalculated)))
                    {
                        if (CPD_Objs.HasBitSet((int)(ste.VarType.fAllocated), (int)(AllocStatus.asCalculated)))
                        {
                            ComputeHashNumForType(arg, ste.VarType);
                            desdt = ste.VarType.GetTypeDescriptor();
                        }
                        else
                        {
                            throw (new NotImplementedException("Type descriptor should be calculated on base type: " + ste.VarType.PNazwa));
                        }
                    }
                    wrt.Write(desdt.value);
                }
            }
            wrt.Flush();
            mem.Seek(0, SeekOrigin.Begin);
            long guid = this.EstimateInternalTypeGuid(mem);            
            fb.UpdateTypeDescriptor(guid);
        }

        /// <summary>
        /// Builds the function hash with '%' after the name and '@' before each offset. The member
        /// variables hashed here include the function's parameters and locals.
        /// </summary>
        private void ComputeHashNumForFunction(STParser.ParserArguments arg, STFunction fn)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            System.IO.StreamWriter wrt = new System.IO.StreamWriter(mem, Encoding.UTF8);
            wrt.Write(fn.PNazwa);
            wrt.Write('%');
            foreach (STIdentifier iIdf in fn.Members)
            {
                STVariable ste = iIdf as STVariable;
                if (ste != null)
                {
                    wrt.Write(ste.Nazwa);
                    wrt.Write('@');
                    wrt.Write(ste.fMemLocale.OffsetVaue);
                    STTypeDescriptor desdt = ste.VarType.GetTypeDescriptor();
                    if (!CPD_Objs.HasBitSet((int)(desdt.status), (int)(AllocStatus.asCalculated)))
                    {
                        if (CPD_Objs.HasBitSet((int)(ste.VarType.fAllocated), (int)(AllocStatus.asCalculated)))
                        {
                            ComputeHashNumForType(arg, ste.VarType);
                            desdt = ste.VarType.GetTypeDescriptor();
                        }
                        else
                        {
                            throw (new NotImplementedException("Type descriptor should be calculated on base type: " + ste.VarType.PNazwa));
                        }
                    }
                    wrt.Write(desdt.value);
                }
            }
            wrt.Flush();
            mem.Seek(0, SeekOrigin.Begin);
            long guid = this.EstimateInternalTypeGuid(mem);
            fn.UpdateTypeDescriptor(guid);
        }

        /// <summary>
        /// An array's hash covers its own name, its element type's name and descriptor, and the
        /// level number and integer bounds of each dimension.
        /// </summary>
        private void ComputeHashNumForArray(STParser.ParserArguments arg, STArrayType ar)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            System.IO.StreamWriter wrt = new System.IO.StreamWriter(mem, Encoding.UTF8);
            wrt.Write(ar.PNazwa);
            wrt.Write(';');
            wrt.Write(ar.TypeOf.PNazwa);
            STTypeDescriptor basedesdt = ar.TypeOf.GetTypeDescriptor();
            // The element type's descriptor is computed on demand in the same way as a member's.
            // It throws if the element type has never been allocated.
            if (!CPD_Objs.HasBitSet((int)(basedesdt.status), (int)(AllocStatus.asCalculated)))
            {
                if (CPD_Objs.HasBitSet((int)(ar.TypeOf.fAllocated), (int)(AllocStatus.asCalculated)))
                {
                    ComputeHashNumForType(arg, ar.TypeOf);
                    basedesdt = ar.TypeOf.GetTypeDescriptor();
                }
                else
                {
                    throw (new NotImplementedException("Type descriptor should be calculated on base type: " + ar.TypeOf.PNazwa));
                }
            }
            wrt.Write(basedesdt.value);
            // Each dimension writes its level number, lower bound and upper bound, so arrays that
            // differ only in bounds hash differently.
            foreach (STArrayLevel aLvl in ar.Levels)
            {
                wrt.Write(aLvl.LevelNo);
                wrt.Write(aLvl.LowBoundAsInt);
                wrt.Write(aLvl.UprBoundAsInt);
            }
            wrt.Flush();
            mem.Seek(0, SeekOrigin.Begin);
            long guid = this.EstimateInternalTypeGuid(mem);
            ar.UpdateTypeDescriptor(guid);
        }

        /// <summary>
        /// Builds the structure hash with ';' after the name and ',' before each member's offset.
        /// </summary>
        private void ComputeHashNumForStruct(STParser.ParserArguments arg, STStructType s)
        {
            System.IO.MemoryStream mem = new System.IO.MemoryStream();
            System.IO.StreamWriter wrt = new System.IO.StreamWriter(mem, Encoding.UTF8);
            wrt.Write(s.PNazwa);
            wrt.Write(';');
            foreach (STIdentifier iIdf in s.Members)
            {
                STVariable ste = iIdf as STVariable;
                if (ste != null)
                {
                    wrt.Write(ste.Nazwa);
                    wrt.Write(',');
                    wrt.Write(ste.fMemLocale.OffsetVaue);
                    STTypeDescriptor desdt = ste.VarType.GetTypeDescriptor();
                    if (!CPD_Objs.HasBitSet((int)(desdt.status), (int)(AllocStatus.asCalculated)))
                    {
                        if (CPD_Objs.HasBitSet((int)(ste.VarType.fAllocated), (int)(AllocStatus.asCalculated)))
                        {
                            ComputeHashNumForType(arg, ste.VarType);
                            desdt = ste.VarType.GetTypeDescriptor();
                        }
                        else
                        {
                            throw (new NotImplementedException("Type descriptor should be calculated on base type: " + ste.VarType.PNazwa));
                        }
                    }
                    wrt.Write(desdt.value);
                }
            }
            wrt.Flush();
            mem.Seek(0, SeekOrigin.Begin);
            long guid = this.EstimateInternalTypeGuid(mem);
            s.UpdateTypeDescriptor(guid);
        }

        /// <summary>
        /// Reduces a stream to a 64-bit value. The stream's MD5 digest has 16 bytes. Each of the 8
        /// result bytes is the product of two adjacent digest bytes and the matching entry of sign,
        /// keeping only the low 8 bits.
        /// </summary>
        private long EstimateInternalTypeGuid(System.IO.Stream s)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider crypt = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hash1 = crypt.ComputeHash(s);
            byte[] res = new byte[8];
            byte[] sign = new byte[] { 29, 101, 67, 179, 83, 19, 103, 131 };
            // Result byte i uses digest bytes 2i and 2i+1: i = 0 uses bytes 0 and 1, and i = 7
            // uses bytes 14 and 15. If either digest byte is zero, that result byte is zero.
            for (int i = 0; i < 8; i++)
            {
                // The multiplication is done in int, where 255*255*255 cannot overflow. The cast
                // to byte then keeps the product modulo 256.
                res[i] = (byte)(hash1[(i << 1)] * hash1[(i << 1) + 1] * sign[i]);
            }
            // BitConverter reads the 8 bytes in the machine's byte order.
            return BitConverter.ToInt64(res, 0);
        }

        /// <summary>
        /// Expands directives in every user function body, every function-block init code and body,
        /// and every program init code and body. Each failing list is reported as E04F and
        /// processing continues with the rest, so the method always returns true.
        /// </summary>
        private bool ExpandDirectives(RootElementIndex index, STParser.ParserArguments arg)
        {
            IdentRoot r = arg.GlobalRoot;

            foreach (STFunction fn in index.usrFnIndex)
            {
                if (!UnrollDirectives(arg, fn, fn.fBodyCode))
                {
                    arg.Errors.ReportError(-1, String.Format(Messages.Generator_E04F, fn.PNazwa));
                }
            }
            foreach (STFunctionBlock iFnBlk in index.fbIndex)
            {
                if (!UnrollDirectives(arg, iFnBlk, iFnBlk.fInitCode))
                {
                    arg.Errors.ReportError(-1, String.Format(Messages.Generator_E04F, iFnBlk.PNazwa));
                }
                // Function blocks with fbFunBlkParams bit 4 set have only their init code
                // expanded. Their body is left untouched.
                if (!CPD_Objs.HasBitSet(iFnBlk.fbFunBlkParams, 4))
                {
                    if (!UnrollDirectives(arg, iFnBlk, iFnBlk.fBodyCode))
                    {
                        arg.Errors.ReportError(-1, String.Format(Messages.Generator_E04F, iFnBlk.PNazwa));
                    }
                }
            }
            foreach (STProgram iPrg in index.prgIndex)
            {
                if (!UnrollDirectives(arg, iPrg, iPrg.fInitCode))
                {
                    // Program failures are reported at the program's source line, while function
                    // and function-block failures use line -1.
                    arg.Errors.ReportError(iPrg.fSrcLineOffset, String.Format(Messages.Generator_E04F, iPrg.PNazwa));                    
                }
                if (!UnrollDirectives(arg, iPrg, iPrg.fBodyCode))
                {
                    arg.Errors.ReportError(iPrg.fSrcLineOffset, String.Format(Messages.Generator_E04F, iPrg.PNazwa));
                }
            }
            return true;
        }

        /// <summary>
        /// Replaces each directive in one instruction list in place and stops at the first
        /// directive that fails. A null list counts as success.
        /// </summary>
        private bool UnrollDirectives(STParser.ParserArguments arg, STIdentifier MasterID, VMInstrList InstrList)
        {
            int i = 0;

            if (InstrList == null)
            {
                return true;
            }
            // Count is read again on every pass because UnfoldDirective can insert instructions
            // and grow the list.
            for (i = 0; i < InstrList.Count; i++)
            {
                VMInstruction wmi = InstrList.InstrLst[i];

                if (wmi.InstrType == VMInstrType.itDirective)
                {
                    // UnfoldDirective moves i to the last instruction it inserted. The loop then
                    // carries on after the generated code instead of scanning it again.
                    if (!UnfoldDirective(arg, MasterID, InstrList, ref i, wmi))
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Rewrites one directive at index i. Load directives are replaced by the instructions
        /// STParser.InitTypeValue generates for storing a value into the first operand's variable.
        /// Other directives are renamed into standard VM instructions with adjusted operands, and
        /// .RLPUSH and .RLPOP are left as directives. Error cases return the result of ReportError
        /// or false.
        /// </summary>
        static private bool UnfoldDirective(STParser.ParserArguments arg, STIdentifier MasterID, VMInstrList InstrList, ref int i, VMInstruction wmi)
        {
            switch (wmi.InstrName)
            {
                // .LOADOFF stores the memory offset of the variable named by the second operand
                // into the variable named by the first.
                case ".LOADOFF":
                    {
                        VMOperand op1 = wmi.Operands[0];
                        VMOperand op2 = wmi.Operands[1];
                        int relscope = 0;
                        // The destination operand is bound to a variable only when it has no
                        // identifier yet.
                        if (op1.RelIdent == null)
                        {
                            if (!FixTypicalOperandVariable(op1, MasterID, arg))
                            {
                                return false;
                            }
                        }
                        STIdentifier sop1 = op1.RelIdent;
                        // The offset variable is searched first among the master's members. If it
                        // is not found there, it is searched in global types, with relscope forced
                        // to -2 to mark that lookup.
                        STIdentifier sop2 = MasterID.QueryMemberName(op2.OperName);
                        if (sop2 == null)
                        {
                            sop2 = arg.GlobalRoot.QueryGlobalNameType(op2.OperName, out relscope);
                            relscope = -2;
                        }
                        // This loop runs at most twice. A member or global-type hit that is not a
                        // variable is discarded, and the name is then looked up with
                        // GetIdentifierByNameEx (relscope -3). That second result ends the loop
                        // whether or not it is a variable.
                        for (; ; )
                        {
                            if (sop2 == null)
                            {
                                sop2 = arg.GlobalRoot.GetIdentifierByNameEx(op2.OperName);
                                relscope = -3;
                            }
                            if (sop2 is STVariable)
                            {
                                break;
                            }
                            if (relscope != -2 && relscope != 0)
                            {
                                // ok
                                break;
                            }
                            sop2 = null;
                        }
                        STVariable oVar = sop2 as STVariable;
                        if (oVar != null)
                        {
                            VMOperand localLoadMem = new VMOperand();
                            VMInstrList dirInstrList = new VMInstrList();
                            KeyValPair vale = new KeyValPair();
                            STVariable memVar = op1.RelIdent as STVariable;
                            vale.TypeVal = memVar.VarType;
                            // The offset is passed as decimal text, typed as the destination
                            // variable's type.
                            vale.Value = String.Format("{0}", oVar.fMemLocale.OffsetVaue);
                            if (!STParser.InitTypeValue(memVar, vale, arg, MasterID, dirInstrList, wmi.fSrcLineOffset))
                            {
                                return false;
                            }
                            // The first generated instruction overwrites the directive and the
                            // rest are inserted after it. For example, with the directive at 5 and
                            // three generated instructions, slots 5, 6 and 7 are filled and i ends
                            // at 7.
                            for (int lp = 0; lp < dirInstrList.Count; lp++)
                            {
                                if (lp == 0)
                                {
                                    InstrList.InstrLst[i] = dirInstrList.InstrLst[lp];
                                }
                                else
                                {
                                    i++;
                                    InstrList.InstrLst.Insert(i, dirInstrList.InstrLst[lp]);
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }
                // Both directives store the allocated byte size of the second operand, looked up
                // as a member first and then as a global type. .LOADSIZEA8 passes the size through
                // STUtils.AdjustAlignTo8 first.
                case ".LOADSIZE":
                case ".LOADSIZEA8":
                    {
                        VMOperand op1 = wmi.Operands[0];
                        VMOperand op2 = wmi.Operands[1];
                        int relscope;
                        STIdentifier sop2 = MasterID.QueryMemberName(op2.OperName);
                        if (sop2 == null)
                        {
                            sop2 = arg.GlobalRoot.QueryGlobalNameType(op2.OperName, out relscope);
                        }
                        if (sop2 != null)
                        {
                            VMOperand localLoadMem = new VMOperand();
                            VMInstrList dirInstrList = new VMInstrList();
                            KeyValPair vale = new KeyValPair();
                            if (op1.RelIdent == null)
                            {
                                if (!FixTypicalOperandVariable(op1, MasterID, arg))
                                {
                                    return false;
                                }
                            }
                            STVariable memVar = op1.RelIdent as STVariable;
                            vale.TypeVal = memVar.VarType;
                            int szOf = sop2.fAllocSize;
                            if (wmi.InstrName.Equals(".LOADSIZEA8", System.StringComparison.Ordinal))
                            {
                                szOf = STUtils.AdjustAlignTo8(szOf);
                            }
                            vale.Value = String.Format("{0}", szOf);
                            if (!STParser.InitTypeValue(memVar, vale, arg, MasterID, dirInstrList, wmi.fSrcLineOffset))
                            {
                                return false;
                            }
                            for (int lp = 0; lp < dirInstrList.Count; lp++)
                            {
                                if (lp == 0)
                                {
                                    InstrList.InstrLst[i] = dirInstrList.InstrLst[lp];
                                }
                                else
                                {
                                    i++;
                                    InstrList.InstrLst.Insert(i, dirInstrList.InstrLst[lp]);
                                }
                            }
                        }
                        else
                        {
                            return false;
                        }
                        break;
                    }
                // .LOADIMM stores the second operand's name text as a literal value, converted
                // according to the destination variable's type.
                case ".LOADIMM":
                    {
                        KeyValPair vale = new KeyValPair();
                        VMOperand op1 = wmi.Operands[0];
                        if (op1.RelIdent == null)
                        {
                            if (!FixTypicalOperandVariable(op1, MasterID, arg))
                            {
                                return false;
                            }
                        }
                        STVariable memVar = op1.RelIdent as STVariable;
                        VMInstrList dirInstrList = new VMInstrList();
                        vale.TypeVal = memVar.VarType;
                        vale.Value = wmi.Operands[1].OperName;
                        if (!STParser.InitTypeValue(memVar, vale, arg, MasterID, dirInstrList, wmi.fSrcLineOffset))
                        {
                            return false;
                        }
                        for (int lp = 0; lp < dirInstrList.Count; lp++)
                        {
                            if (lp == 0)
                            {
                                InstrList.InstrLst[i] = dirInstrList.InstrLst[lp];
                            }
                            else
                            {
                                i++;
                                InstrList.InstrLst.Insert(i, dirInstrList.InstrLst[lp]);
                            }
                        }
                        break;
                    }
                // .MULT and .INCOFF are handed to UseSimpleDirectiveExpansion with MUL and ADD
                // from the default namespace.
                case ".MULT":
                    {
                        if (!UseSimpleDirectiveExpansion(arg, wmi, STParser.MakeNamespaceIdent(STParser.fDefNamespace, "MUL")))
                        {
                            return false;
                        }
                        break;
                    }
                case ".INCOFF":
                    {
                        if (!UseSimpleDirectiveExpansion(arg, wmi, STParser.MakeNamespaceIdent(STParser.fDefNamespace, "ADD")))
                        {
                            return false;
                        }
                        break;
                    }
                // .DPWRL becomes a standard instruction in the VM system namespace, named DPWRL4A
                // in ARM32 mode.
                case ".DPWRL":
                    {
                        wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, arg.UseARM32modeModifications ? "DPWRL4A" : "DPWRL");
                        wmi.InstrType = VMInstrType.itStandard;
                        VMOperand oPd = null;
                        // A third operand naming a global type is required. Without it, error E052
                        // is reported.
                        if (wmi.Operands.Count > 2)
                        {
                            oPd = wmi.Operands[2];
                        }
                        if (oPd == null)
                        {
                            return arg.Errors.ReportError(wmi.fSrcLineOffset, String.Format(Messages.Generator_E052, "DPWRL"));
                        }
                        int relscope;
                        STIdentifier idf = arg.GlobalRoot.QueryGlobalNameType(oPd.OperName, out relscope);
                        if (idf != null)
                        {
                            oPd.OperType = VMInstrType.itImmediateValue;
                            oPd.OperName = "#";
                            // The type name is replaced by an immediate holding the type's
                            // allocated size in hex: 8 digits in ARM32 mode, otherwise 4. The last
                            // argument depends on whether OtherFlags bit 4 is clear.
                            oPd.OperCode = STUtils.IntToHexEx(idf.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, !CPD_Objs.HasBitSet(arg.OtherFlags, 4));
                            oPd.RelIdent = null;
                        }
                        else
                        {
                            return arg.Errors.ReportError(wmi.fSrcLineOffset, String.Format(Messages.Parser_E27E, oPd.OperName));
                        }
                        break;
                    }
                // .DPRDL is handled exactly like .DPWRL, using DPRDL and DPRDL4A.
                case ".DPRDL":
                    {
                        wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, arg.UseARM32modeModifications ? "DPRDL4A" : "DPRDL");
                        wmi.InstrType = VMInstrType.itStandard;
                        VMOperand oPd = null;
                        if (wmi.Operands.Count > 2)
                        {
                            oPd = wmi.Operands[2];
                        }
                        if (oPd == null)
                        {
                            return arg.Errors.ReportError(wmi.fSrcLineOffset, String.Format(Messages.Generator_E052, "DPRDL"));
                        }
                        int relscope;
                        STIdentifier idf = arg.GlobalRoot.QueryGlobalNameType(oPd.OperName, out relscope);
                        if (idf != null)
                        {
                            oPd.OperType = VMInstrType.itImmediateValue;
                            oPd.OperName = "#";
                            oPd.OperCode = STUtils.IntToHexEx(idf.fAllocSize, arg.UseARM32modeModifications ? 8 : 4, !CPD_Objs.HasBitSet(arg.OtherFlags, 4));
                            oPd.RelIdent = null;
                        }
                        else
                        {
                            return arg.Errors.ReportError(wmi.fSrcLineOffset, String.Format(Messages.Parser_E27E, oPd.OperName));
                        }
                        break;
                    }
                // .COPYPTR becomes MEMCP, or MEMCP4A in ARM32 mode.
                case ".COPYPTR":
                    {
                        if (!arg.UseARM32modeModifications)
                        {
                            wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "MEMCP");
                        }
                        else
                        {
                            wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "MEMCP4A");
                        }
                        wmi.InstrType = VMInstrType.itStandard;
                        // An immediate operand is appended holding half the numeric value of
                        // CompilerWidth, as produced by the right shift.
                        wmi.Operands.Add(new VMOperand("#", STUtils.IntToHexEx((int)(arg.CompilerWidth) >> 1, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                        break;
                    }
                // .CIOD depends on the pointer width. An unset width is error E297. A 16-bit width
                // becomes a 2-byte MEMCP or MEMCP4A. A 32-bit width becomes INT_TO_DINT. Any other
                // width throws.
                case ".CIOD":
                    {
                        switch (arg.CompilerWidth)
                        {
                            case STParser.ParserArguments.PointerWidth.pwNotSet:
                                {
                                    return arg.Errors.ReportError(wmi.fSrcLineOffset, Messages.Parser_E297);                                    
                                }
                            case STParser.ParserArguments.PointerWidth.pw16bit:
                                {
                                    if (arg.UseARM32modeModifications)
                                    {
                                        wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "MEMCP4A");
                                    }
                                    else
                                    {
                                        wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fVMSysNamespace, "MEMCP");
                                    }
                                    wmi.InstrType = VMInstrType.itStandard;
                                    wmi.Operands.Add(new VMOperand("#", STUtils.IntToHexEx(2, arg.UseARM32modeModifications ? 8 : 4, true), null, VMInstrType.itImmediateValue));
                                    break;
                                }
                            case STParser.ParserArguments.PointerWidth.pw32bit:
                                {
                                    wmi.InstrName = STParser.MakeNamespaceIdent(STParser.fDefNamespace, "INT_TO_DINT");
                                    // For 32-bit pointers the instruction is bound by code:
                                    // InstrExec is filled in from the VM function that matches
                                    // InstrCode.
                                    wmi.InstrCode = "190C";
                                    arg.GlobalRoot.SelectAnyVMFunctionByCode(wmi.InstrCode, out wmi.InstrExec);
                                    wmi.InstrType = VMInstrType.itStandard;
                                    break;
                                }
                            default:
                                throw new NotImplementedException();
                        }
                        break;
                    }
                // .RLPUSH is only validated. Every operand must be a label or E05B is reported,
                // and the directive stays in the list.
                case ".RLPUSH":
                    {
                        foreach (VMOperand iOp in wmi.Operands)
                        {
                            if (iOp.OperType != VMInstrType.itLabel)
                            {
                                return arg.Errors.ReportError(wmi.fSrcLineOffset, String.Format(Messages.Generator_E05B, iOp.OperName));
                            }
                        }
                        break;
                    }
                // .RLPOP needs no rewriting and stays in the list as a directive.
                case ".RLPOP":
                    {
                        break;
                    }
                // Any directive name not listed above is reported as E050.
                default:
                    {
                        return arg.Errors.ReportError(wmi.fSrcLineOffset, String.Format(Messages.Generator_E050, wmi.InstrName));
                    }
            }
            return true;
        }

        /// <summary>
        /// Binds an operand to the variable it names, using the same member, global-type, then
        /// GetIdentifierByNameEx search as .LOADOFF. It returns false and leaves RelIdent unset
        /// when no variable is found.
        /// </summary>
        private static bool FixTypicalOperandVariable(VMOperand operand, STIdentifier MasterID, STParser.ParserArguments arg)
        {
            int relscope = 0;
            STIdentifier sop2 = MasterID.QueryMemberName(operand.OperName);
            if (sop2 == null)
            {
                sop2 = arg.GlobalRoot.QueryGlobalNameType(operand.OperName, out relscope);
                relscope = -2;
            }
            // A non-variable hit from the member or global-type lookup is discarded once, and the
            // fallback lookup then ends the loop.
            for (; ; )
            {
                if (sop2 == null)
                {
                    sop2 = arg.GlobalRoot.GetIdentifierByNameEx(operand.OperName);
                    relscope = -3;
                }
                if (sop2 is STVariable)
                {
                    break;
                }
                if (relscope != -2 && relscope != 0)
                {
                    // ok
                    break;
                }
                sop2 = null;
            }
            STVariable oVar = sop2 as STVariable;
            if (oVar != null)
            {
                // Only STVariable results are stored, so callers can cast RelIdent to STVariable
                // after a successful call.
                operand.RelIdent = oVar;
            }
            else
            {
                return false;
            }
            return true;
        }

        #endregion
    }
}
