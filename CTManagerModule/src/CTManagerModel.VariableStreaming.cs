/*
 * Builds the list of start addresses and byte lengths that make up one variable-length stream, and
 * records where each module's data sits inside the concatenated bytes. AddVariableLengthStreaming
 * clears the shared address and length lists. It refills them from the IC document's bootstrap
 * streaming entry, then with one block per enabled trackpad output, then passes the grid's
 * selected options to CheckForDoubleStreamingAndCorrect_Grid. That helper reuses entries already
 * in the lists when an option falls inside them and appends new entries otherwise, so it has to
 * run after the lists are filled. At the end the lists are copied to arrays and the packet count
 * is derived from the total byte count at 32 bytes per packet.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.ComponentModel;
using System.Windows;
using TrackpadModule;
using ButtonsModule;
using SliderModule;
using TemperatureModule;
using HallFlagsModule;
using KeyboardModule;
using GridModule;
using CommonModule;
using TreeSettingsModule;

namespace CTManagerModule
{
	public partial class CTManagerModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Rebuilds Addresses_8bit or Addresses_16bit, Lengths, and the per-module index and length
		/// lists from the current IC document and the trackpad and grid models. Entry i of the
		/// active address list always pairs with Lengths[i]. Each entry's bytes follow the previous
		/// entry's bytes in the stream, so a module's offset is the sum of the lengths before its
		/// first entry.
		/// </summary>
		public void AddVariableLengthStreaming()
		{
            // Marks the trackpad model's streaming setup as not done before anything is rebuilt.
            // This method never sets the flag back to true.
            TrackpadModel.trackpadModel.VariableStreamingDone = false;
            // Every call starts from empty lists, so nothing from an earlier configuration carries
            // over. The bootstrap entries are always re-added first, which places them at stream
            // offset 0.
            Addresses_8bit.Clear();
            Addresses_16bit.Clear();
            Lengths.Clear();
            #region bootstrap streaming

            string[] addresses;
            string[] lengths;
            // Absolute XPath from the document root. When the IC has no Streaming element, the
            // bootstrap block is skipped and the trackpad block starts at offset 0.
            XmlNode bootstrapStreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Streaming");
            if (bootstrapStreamingNode != null)
            {
                if (bootstrapStreamingNode.Attributes["Addresses"] != null)
                {
                    // Addresses and Lengths are parallel comma-separated lists. Whenever Addresses
                    // is present, Lengths must also be present with at least as many items, or the
                    // Value or Lengths[i] access throws.
                    addresses = bootstrapStreamingNode.Attributes["Addresses"].Value.Split(',');
                    lengths = bootstrapStreamingNode.Attributes["Lengths"].Value.Split(',');
                    for (int i = 0; i < addresses.Length; i++)
                    {
                        // Bootstrap entries test only Addressing_16bit, so they go to the 8-bit
                        // list whenever 16-bit addressing is off. The module blocks below check
                        // Addressing_8bit first instead.
                        if (Addressing_16bit)
                        {
                            // Each address must contain an 'x' with hex digits after it. For
                            // example, "0x1A" splits to "1A" and parses to 26. A value with no 'x'
                            // makes [1] throw IndexOutOfRangeException.
                            Addresses_16bit.Add(Convert.ToUInt16(addresses[i].Split('x')[1], 16));
                        }
                        else
                        {
                            Addresses_8bit.Add(((byte)Convert.ToInt32(addresses[i].Split('x')[1], 16)));
                        }
                        // Lengths are decimal byte counts, parsed without a hex prefix.
                        Lengths.Add(Int32.Parse(lengths[i]));
                    }

                }

            }
            #endregion

            // The trackpad block is built only when the IC defines a Trackpad module. When the IC
            // has no Trackpad module but its name contains IQS5, the fixed two-entry layout in the
            // else branch is used.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad") != null)
            {
                // When the trackpad model reports IsIndexUsed, this whole branch is skipped. No
                // trackpad entries, index or packet count are produced here in that case.
                if (TrackpadModel.trackpadModel.IsIndexUsed == false)
                {
                    XmlNode trackpadStreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                    // The trackpad bookkeeping is reset, and AmountOfTrackpadBytes accumulates the
                    // byte total of every block added below. That total becomes the single
                    // TrackpadLengths entry.
                    TrackpadIndex.Clear();
                    TrackpadLengths.Clear();
                    AmountOfTrackpadBytes = 0;
                    isFirstAddVariableStreaming = false;

                    // Each enabled trackpad output appends one entry and adds the same byte count
                    // to the running trackpad total. Per-channel blocks use 2 bytes per channel. A
                    // 2D pad uses MaxTxs × MaxRxs channels and any other pad uses columns × rows,
                    // so 16 Tx × 12 Rx gives 384 bytes and 10 × 8 gives 160 bytes.
                    if (TrackpadModel.trackpadModel.CountsStreamed)
                    {
                        if (Addressing_8bit)
                        {
                            // The Trackpad* attribute is tried first and passed as-is. Convert
                            // with base 16 accepts an optional 0x prefix. The fallback
                            // StartAddress attribute has its prefix removed by splitting on 'x',
                            // because the Split binds only to the right-hand operand of ??.
                            Addresses_8bit.Add((byte)Convert.ToUInt32((trackpadStreamingNode.Attributes["TrackpadCountValues"]?.Value ?? trackpadStreamingNode.Attributes["CountValuesStartAddress"].Value.ToString().Split('x')[1]), 16));
                        }
                        else if (Addressing_16bit)
                        {
                            // In this overload the Split applies to whichever attribute value was
                            // chosen, so both names must contain an 'x'.
                            Addresses_16bit.Add(Convert.ToUInt16((trackpadStreamingNode.Attributes["TrackpadCountValues"]?.Value ?? trackpadStreamingNode.Attributes["CountValuesStartAddress"].Value).ToString().Split('x')[1], 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2);
                        }

                        // Incremented once for every block appended. It is not reset in this
                        // method, so its value keeps growing across calls.
                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2;
                        }
                        else
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2;
                        }

                    }
                    // The reference values block has the same size as the counts block and uses
                    // the same attribute fallback.
                    if (TrackpadModel.trackpadModel.StreamCountsAndRefEnabled)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32((trackpadStreamingNode.Attributes["TrackpadReferenceValues"]?.Value ?? trackpadStreamingNode.Attributes["ReferenceValuesStartAddress"].Value.ToString().Split('x')[1]), 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16((trackpadStreamingNode.Attributes["TrackpadReferenceValues"]?.Value ?? trackpadStreamingNode.Attributes["ReferenceValuesStartAddress"].Value.ToString().Split('x')[1]), 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2);
                        }

                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2;
                        }
                        else
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2;
                        }
                    }

                    // The fallback uses ?. on the attribute, so if neither delta attribute exists,
                    // null reaches Convert. Convert returns 0 for a null string, which adds
                    // address 0 instead of throwing.
                    if (TrackpadModel.trackpadModel.StreamDeltasEnabled)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32((trackpadStreamingNode.Attributes["TrackpadDeltaValues"]?.Value ?? trackpadStreamingNode.Attributes["DeltaValuesStartAddress"]?.Value.ToString().Split('x')[1]), 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16((trackpadStreamingNode.Attributes["TrackpadDeltaValues"]?.Value ?? trackpadStreamingNode.Attributes["DeltaValuesStartAddress"]?.Value.ToString().Split('x')[1]), 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2);
                        }

                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2;
                        }
                        else
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2;
                        }
                    }

                    // Four attribute names are tried in order and the first one present wins. Only
                    // the last name is split on 'x'. The first three are parsed as-is, with an
                    // optional 0x prefix.
                    if (TrackpadModel.trackpadModel.StreamATICompensationEnabled)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32((trackpadStreamingNode.Attributes["TrackpadATICompensationValues"]?.Value ?? trackpadStreamingNode.Attributes["ATICompensationValuesStartAddress"]?.Value ?? 
                                trackpadStreamingNode.Attributes["TrackpadASCCompensationValues"]?.Value ?? trackpadStreamingNode.Attributes["ASCCompensationValuesStartAddress"]?.Value.ToString().Split('x')[1]), 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16((trackpadStreamingNode.Attributes["TrackpadATICompensationValues"]?.Value ?? trackpadStreamingNode.Attributes["ATICompensationValuesStartAddress"]?.Value ?? trackpadStreamingNode.Attributes["TrackpadASCCompensationValues"]?.Value ??
                                trackpadStreamingNode.Attributes["ASCCompensationValuesStartAddress"]?.Value.ToString().Split('x')[1]), 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2);
                        }

                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * 2;
                        }
                        else
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2;
                        }
                    }
                    // IndexOf returns the first enabled custom option, so only one custom block is
                    // streamed even when several are enabled.
                    if (TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.Contains(true))
                    {
                        int index = TrackpadModel.trackpadModel.CustomStreamingOptionsEnabled.IndexOf(true);
                        if (Addressing_8bit)
                        {
                            // The custom option's start address string is parsed as base-16
                            // without splitting, so it may carry a 0x prefix or be bare hex.
                            Addresses_8bit.Add((byte)Convert.ToUInt32(TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses[index], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(TrackpadModel.trackpadModel.CustomStreamingOptionsStartAddresses[index], 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            // Each channel contributes that option's own byte count instead of the
                            // fixed 2. For example, 16 × 12 channels at 4 bytes each gives 768
                            // bytes.
                            Lengths.Add(TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes[index]);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes[index]);
                        }

                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxTxs * TrackpadModel.trackpadModel.MaxRxs * TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes[index];
                        }
                        else
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.CustomStreamingOptionAmountsOfBytes[index];

                        }
                    }

                    // Touch status is bit-packed. A 2D pad, or a pad with IsTouch2D set, uses
                    // TouchBytesPerRow_2D bytes for each row. Otherwise it uses 2 bits per channel
                    // rounded up to whole bytes, or 2 bytes per row when IsPXMFingerData is set.
                    if (TrackpadModel.trackpadModel.StreamTouchBitsEnabled)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32(trackpadStreamingNode.Attributes["TouchStatusStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["TouchStatusStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D || TrackpadModel.trackpadModel.IsTouch2D)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.TouchBytesPerRow_2D);
                        }
                        else
                        {
                            if (!TrackpadModel.trackpadModel.IsPXMFingerData)
                            {
                                // Decimal division keeps the fraction so Math.Ceiling can round
                                // up. For example, 9 rows × 7 columns × 2 bits = 126 bits, and
                                // 126/8 = 15.75 becomes 16 bytes. Integer division would give 15.
                                Lengths.Add((int)Math.Ceiling((decimal)(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.AmountOfColumns * 2) / 8));
                            }
                            else
                            {
                                Lengths.Add(TrackpadModel.trackpadModel.AmountOfRows * 2);
                            }
                        }

                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D || TrackpadModel.trackpadModel.IsTouch2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.TouchBytesPerRow_2D;
                        }
                        else
                        {
                            if (!TrackpadModel.trackpadModel.IsPXMFingerData)
                            {
                                AmountOfTrackpadBytes += (int)Math.Ceiling((decimal)(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.AmountOfColumns * 2) / 8);
                            }
                            else
                            {
                                AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfRows * 2;
                            }
                        }
                    }

                    // Snap status uses the same bit-packed sizing as touch status, except there is
                    // no IsPXMFingerData branch.
                    if (TrackpadModel.trackpadModel.StreamSnapBitsEnabled)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32(trackpadStreamingNode.Attributes["SnapStatusStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["SnapStatusStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        if (TrackpadModel.trackpadModel.Is2D || TrackpadModel.trackpadModel.IsTouch2D)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.TouchBytesPerRow_2D);
                        }
                        else
                        {
                            Lengths.Add((int)Math.Ceiling((decimal)(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.AmountOfColumns * 2) / 8));
                        }

                        AmountOfIndicesToRemove++;

                        if (TrackpadModel.trackpadModel.Is2D || TrackpadModel.trackpadModel.IsTouch2D)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.TouchBytesPerRow_2D;
                        }
                        else
                        {
                            AmountOfTrackpadBytes += (int)Math.Ceiling((decimal)(TrackpadModel.trackpadModel.AmountOfRows * TrackpadModel.trackpadModel.AmountOfColumns * 2) / 8);
                        }
                    }

                    if (TrackpadModel.trackpadModel.RelativeXYAvailable)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32(trackpadStreamingNode.Attributes["RelativeXYStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["RelativeXYStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        // Relative XY is a fixed 4-byte block, whatever the pad size.
                        Lengths.Add(4);

                        AmountOfIndicesToRemove++;

                        AmountOfTrackpadBytes += 4;
                    }

                    if (TrackpadModel.trackpadModel.FingersIDAvailable)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32(trackpadStreamingNode.Attributes["FingerIDStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["FingerIDStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        // Finger IDs take one byte per finger slot, so MaxAmountOfFingers bytes.
                        Lengths.Add(TrackpadModel.trackpadModel.MaxAmountOfFingers);

                        AmountOfIndicesToRemove++;

                        AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxAmountOfFingers;
                    }
                    if (TrackpadModel.trackpadModel.FingersXYAvailable)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32(trackpadStreamingNode.Attributes["FingerStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["FingerStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        if (!TrackpadModel.trackpadModel.IsCustomFingerDataDefined)
                        {
                            // Without a custom finger layout, each finger takes 2 bytes per entry
                            // in FingerDataAvailable. For example, 5 fingers × 4 fields × 2 = 40
                            // bytes. With IsCustomFingerDataDefined set, AmountOfBytesPerFinger is
                            // used instead.
                            Lengths.Add(TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.FingerDataAvailable.Count * 2);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.AmountOfBytesPerFinger);
                        }


                        AmountOfIndicesToRemove++;

                        // The running trackpad total uses the same two formulas, except that
                        // IsPXMFingerData adds a fixed 10 bytes whatever the finger count.
                        if (!TrackpadModel.trackpadModel.IsPXMFingerData)
                        {
                            if (!TrackpadModel.trackpadModel.IsCustomFingerDataDefined)
                            {
                                AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.FingerDataAvailable.Count * 2;
                            }
                            else
                            {
                                AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.AmountOfBytesPerFinger;
                            }
                        }
                        else
                        {
                            AmountOfTrackpadBytes += 10;
                        }
                    }
                    if (TrackpadModel.trackpadModel.CircularDisplayActive)
                    {
                        if (Addressing_8bit)
                        {
                            Addresses_8bit.Add((byte)Convert.ToUInt32(trackpadStreamingNode.Attributes["WheelOutputStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        else if (Addressing_16bit)
                        {
                            Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["WheelOutputStartAddress"].Value.ToString().Split('x')[1], 16));
                        }
                        // Wheel output is sized with the same per-finger formula as the finger
                        // data block.
                        if (!TrackpadModel.trackpadModel.IsCustomFingerDataDefined)
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.FingerDataAvailable.Count * 2);
                        }
                        else
                        {
                            Lengths.Add(TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.AmountOfBytesPerFinger);
                        }


                        AmountOfIndicesToRemove++;

                        if (!TrackpadModel.trackpadModel.IsCustomFingerDataDefined)
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.FingerDataAvailable.Count * 2;
                        }
                        else
                        {
                            AmountOfTrackpadBytes += TrackpadModel.trackpadModel.MaxAmountOfFingers * TrackpadModel.trackpadModel.AmountOfBytesPerFinger;
                        }
                    }
                    // The trackpad block starts at the byte offset equal to the sum of the
                    // bootstrap lengths. For example, bootstrap lengths 2,4,10 put it at offset
                    // 16. Without a bootstrap Lengths attribute it starts at offset 0.
                    TrackpadIndex.Add(bootstrapStreamingNode?.Attributes["Lengths"]?.Value.Split(',').ToList().Select(int.Parse).ToList().Sum() ?? 0);
                    // TrackpadIndex and TrackpadLengths each gain one entry that describes the
                    // whole trackpad block as one contiguous span of the stream.
                    TrackpadLengths.Add(AmountOfTrackpadBytes);

                    // When no trackpad output was enabled, the entry just added is removed again,
                    // so an empty trackpad block is never recorded.
                    if (AmountOfTrackpadBytes == 0)
                    {
                        TrackpadIndex.RemoveAt(TrackpadIndex.Count - 1);
                        TrackpadLengths.RemoveAt(TrackpadLengths.Count - 1);
                    }

                    // The arrays are filled here already. If a Grid module exists, they are
                    // rebuilt at the end after grid entries may have been appended.
                    if (Addressing_8bit)
                    {
                        adress_array = Addresses_8bit.ToArray();
                    }
                    else if (Addressing_16bit)
                    {
                        adress_array_16bit = Addresses_16bit.ToArray();
                    }
                    length_array = Lengths.ToArray();
                    // The packet count is the total byte count divided by 32 and rounded up. For
                    // example, 70 bytes gives ceiling(2.19) = 3 packets, and 64 bytes gives
                    // exactly 2.
                    AmountOfPackets = (int)Math.Ceiling(Lengths.Sum() / 32d);
                }

            }
            else if (ICModel.CurrentIC.DeviceName.Contains("IQS5"))
            {
                // This layout always uses the 16-bit address list and always streams counts
                // followed by references.
                XmlNode trackpadStreamingNode = ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Trackpad");
                // With the flag false, the last two address and length entries and the last
                // trackpad index and length are dropped before two new ones are appended.
                // TrackpadIndex and TrackpadLengths are not cleared in this branch. The trackpad
                // branch above also sets this flag to false.
                if (!isFirstAddVariableStreaming)
                {
                    Addresses_16bit.RemoveRange(Addresses_16bit.Count - 2, 2);
                    Lengths.RemoveRange(Lengths.Count - 2, 2);
                    TrackpadIndex.RemoveAt(TrackpadIndex.Count - 1);
                    TrackpadLengths.RemoveAt(TrackpadLengths.Count - 1);
                }
                // Unlike the trackpad branch, this takes TrackpadCountValues and
                // TrackpadReferenceValues directly and splits them on 'x'. Both attributes must
                // exist and contain the prefix.
                Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["TrackpadCountValues"].Value.ToString().Split('x')[1], 16));
                Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2);
                Addresses_16bit.Add(Convert.ToUInt16(trackpadStreamingNode.Attributes["TrackpadReferenceValues"].Value.ToString().Split('x')[1], 16));
                Lengths.Add(TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2);
                // There is no null-conditional here, so this branch requires the IC's Streaming
                // element with a Lengths attribute.
                TrackpadIndex.Add(bootstrapStreamingNode.Attributes["Lengths"].Value.Split(',').ToList().Select(int.Parse).ToList().Sum());
                // The trackpad span covers both blocks. For example, 10 columns × 8 rows gives 160
                // + 160 = 320 bytes.
                TrackpadLengths.Add(((TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2) + (TrackpadModel.trackpadModel.AmountOfColumns * TrackpadModel.trackpadModel.AmountOfRows * 2)));
                length_array = Lengths.ToArray();
                AmountOfPackets = (int)Math.Ceiling(Lengths.Sum() / 32f);
                isFirstAddVariableStreaming = false;
            }

            // The grid is handled after the trackpad, so grid options can be matched against every
            // entry already in the lists, bootstrap entries included.
            if (ICModel.CurrentIC.ICDocument.DocumentElement.SelectSingleNode("/IC/Modules/Grid") != null)
            {
                GridIndex.Clear();
                GridLengths.Clear();

                List<(StreamingOptionModel Option, string StartAddress, int Length)> optionData = new();

                // Only selected selections count, and every option inside each selected selection
                // is streamed.
                foreach (StreamingOptionSelectionModel selection in GridModel.gridModel.SelectionOptions.Where(s => s.IsSelected).ToList())
                {
                    foreach (StreamingOptionModel option in selection.Options)
                    {
                        string addr = option.StartAddress;
                        int bytesperValue = option.AmountOfBytesPerValue;
                        int AmountOfColumns = GridModel.gridModel.AmountOfColumns;
                        int AmountOfRows = GridModel.gridModel.AmountOfRows;
                        int offsetbetweenrows = option.OffsetBetweenRows;
                        // An option's size is its values plus the padding after each row. For
                        // example, 6 columns × 4 rows × 2 bytes + 2 padding bytes × 4 rows = 48 +
                        // 8 = 56 bytes.
                        int length = (AmountOfColumns * AmountOfRows * bytesperValue) + (offsetbetweenrows * AmountOfRows);
                        optionData.Add((option, addr, length));
                    }
                }


                // This call may append entries to the address and length lists, so the arrays and
                // packet count below have to be built after it.
                CheckForDoubleStreamingAndCorrect_Grid(optionData);
            }
            // The final arrays and packet count reflect everything added above, including grid
            // entries appended by the helper.
            if (Addressing_8bit)
            {
                adress_array = Addresses_8bit.ToArray();
            }
            else if (Addressing_16bit)
            {
                adress_array_16bit = Addresses_16bit.ToArray();
            }
            length_array = Lengths.ToArray();
            AmountOfPackets = (int)Math.Ceiling(Lengths.Sum() / 32f);
        }
        /// <summary>
        /// Places each grid option in the stream. An option fully inside an existing entry reuses
        /// those bytes. An option that starts inside the last entry and runs past its end gets only
        /// the overrun appended. Any other option is appended whole. For each option, in input
        /// order, GridIndex receives its byte offset in the stream and GridLengths receives its
        /// byte length.
        /// </summary>
        public void CheckForDoubleStreamingAndCorrect_Grid(List<(GridModule.StreamingOptionModel Option, string StartAddress, int Length)> optionData)
        {
            // Each address unit holds this many bytes. It converts byte lengths to address spans
            // and address differences back to byte offsets.
            int bytesPerAddress = TreeSettingsModel.treeModel.amountofbytesperaddress;

            var parsedData = optionData.Select(entry =>
            {
                // Start addresses are hex strings. Convert with base 16 accepts an optional 0x
                // prefix. In 16-bit mode a value above 0xFFFF throws OverflowException.
                int parsedAddress = Addressing_8bit ? Convert.ToInt32(entry.StartAddress, 16) : Convert.ToUInt16(entry.StartAddress, 16);
                return (entry.Option, ParsedAddress: parsedAddress, entry.Length);
            }).ToList();


            StreamedRanges.Clear();
            int runningOffset = 0;
            // StreamedRanges maps each existing entry to its half-open address span [start, end)
            // and to the stream offset where its bytes begin. This requires the active address
            // list to have one entry for every Lengths entry.
            for (int i = 0; i < Lengths.Count; i++)
            {
                ushort addr = Addressing_8bit ? Addresses_8bit[i] : Addresses_16bit[i];
                int len = Lengths[i];
                
                int start = (int)addr;
                // For example, an entry at 0x100 with 40 bytes and 2 bytes per address spans 0x100
                // up to 0x114. Its bytes start at the sum of all earlier lengths.
                int end = start + (len / bytesPerAddress);

                StreamedRanges.Add((start, end, runningOffset));
                runningOffset += len;
            }


            GridIndex.Clear();
            GridLengths.Clear();
            int relativeOffset = 0;

            foreach (var (option, optionStart, optionLen) in parsedData)
            {
                // StartOffsetInGrid is the option's position in the grid's own back-to-back
                // layout, which ignores where the bytes actually sit in the stream.
                option.StartOffsetInGrid = relativeOffset;
                relativeOffset += optionLen;

                int optionStartAddr = optionStart;
                // This is the exclusive end address of the option, computed the same way as for
                // existing entries.
                int optionEndAddr = optionStart + (optionLen / bytesPerAddress);

                int fileOffset = -1;

                foreach (var (addrStart, addrEnd, offsetBase) in StreamedRanges)
                {
                    // The first existing entry that fully contains the option wins. For example,
                    // with the entry 0x100 to 0x114 at offset 16, an 8-byte option at 0x104 ends
                    // at 0x108 and gets offset 16 + 4 × 2 = 24. No new entry is appended.
                    if (optionStartAddr >= addrStart && optionEndAddr <= addrEnd)
                    {
                        fileOffset = offsetBase + ((optionStartAddr - addrStart) * bytesPerAddress);
                        break;
                    }
                }
                if (fileOffset == -1)
                {
                    for (int i = 0; i < StreamedRanges.Count; i++)
                    {
                        // Only the last existing entry is allowed to be extended, because appended
                        // bytes land straight after it in the stream.
                        var (addrStart, addrEnd, offsetBase) = StreamedRanges[i];

                        // The option starts inside the last read but runs past its end. Only the
                        // part beyond the end is appended as a new read.
                        if (optionStartAddr >= addrStart && optionStartAddr < addrEnd && optionEndAddr > addrEnd && i == StreamedRanges.Count - 1)
                        {
                            // The reported offset points into the earlier read. The appended
                            // leftover lands at the end of that read in the stream, because that
                            // read is the last one so far.
                            fileOffset = offsetBase + ((optionStartAddr - addrStart) * bytesPerAddress);

                            // For example, with the entry 0x100 to 0x114 at offset 16 and 2 bytes
                            // per address, a 16-byte option at 0x110 ends at 0x118. The overlap is
                            // (0x114 − 0x110) × 2 = 8 bytes, so an 8-byte entry at 0x114 is
                            // appended at offset 56. The option's offset is 16 + 16 × 2 = 48, and
                            // 48 + 8 = 56, so the two parts are contiguous.
                            int overlapBytes = (addrEnd - optionStartAddr) * bytesPerAddress;
                            int leftoverBytes = optionLen - overlapBytes;
                            int leftoverStartAddr = addrEnd;

                            if (Addressing_8bit)
                            {
                                Addresses_8bit.Add((byte)leftoverStartAddr);
                            }
                            else
                            {
                                Addresses_16bit.Add((ushort)leftoverStartAddr);
                            }
                            Lengths.Add(leftoverBytes);

                            // The leftover is recorded as its own range so that later grid options
                            // inside it are reused instead of streamed again.
                            StreamedRanges.Add((leftoverStartAddr, optionEndAddr, runningOffset));
                            runningOffset += leftoverBytes;

                            break;
                        }
                    }
                }

                // No read holds the option and it does not run on from the last read, so the whole
                // option is appended at the current end of the stream.
                if (fileOffset == -1)
                {
                    // The option's bytes start at the current end of the stream, after every
                    // earlier entry, including entries appended for earlier grid options.
                    fileOffset = runningOffset;

                    if (Addressing_8bit)
                    {
                        Addresses_8bit.Add((byte)optionStartAddr);
                    }
                    else
                    {
                        Addresses_16bit.Add((ushort)optionStartAddr);
                    }
                    Lengths.Add(optionLen);

                    // The new range is added so that later options in this loop can match it.
                    StreamedRanges.Add((optionStartAddr, optionEndAddr, runningOffset));
                    runningOffset += optionLen;
                }

                // GridIndex and GridLengths stay parallel to the options in input order, with one
                // entry for each option whichever of the three cases placed it.
                GridIndex.Add(fileOffset);
                GridLengths.Add(optionLen);
            }
        }

    }
}
