/*
 * Models pipe and manhole inspection defect codes and turns a measured reading into a severity
 * score. Each DefectCode holds a fixed DefaultScore and optional percentage and clock thresholds.
 * GetScore walks the percentage ladder if any percentage threshold is set, otherwise the clock
 * ladder, and uses DefaultScore only when no threshold is set at all. GetRehabMethod picks a
 * suggested repair from a manhole component code and falls back to the general RehabMethod. Four
 * static builders return new lists for the PACP, MACP, EU pipe and EU manhole tables, with nothing
 * cached or shared between them. No call order is needed, because both instance methods read only
 * the entry's own fields.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace CyneTra.Core.Survey
{
    /// <summary>
    /// A single entry in a defect code list. It holds the code text, its category, a default
    /// severity, a suggested repair and up to four threshold levels each for percentage and clock
    /// position, and GetScore turns those into a severity. Instances are plain mutable objects;
    /// nothing here enforces unique codes or sensible thresholds.
    /// </summary>
    public class DefectCode
    {
        /// <summary>
        /// Primary key for persistence through the DataAnnotations [Key] attribute. It is virtual,
        /// so derived or proxy types may override it.
        /// </summary>
        [Key]
        public virtual Guid UID { get; set; }

        /// <summary>
        /// The code text as recorded during inspection. Lookups by this value are not guaranteed
        /// unique. In the EU pipe list, for example, "BBA", "BCA", "BCB" and "BCC" each appear
        /// twice with different meanings, so any lookup needs to handle more than one match.
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// A human-readable label stored beside Code; neither GetScore nor GetRehabMethod reads it.
        /// The seed tables reuse the same text for different codes, such as JO and JOL, which are
        /// both "Joint Offset Large" in PACP and in MACP. A Description therefore cannot stand in
        /// for Code when matching entries or telling results apart.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The category the code belongs to. The seed lists use Structural, OnM, Construction and
        /// Miscellaneous.
        /// </summary>
        public DefectCodeType DefectType { get; set; }

        /// <summary>
        /// Returned by GetScore only when every threshold is zero or below. The seed data keeps it
        /// between 0 and 5, and 0 is used for observation-only entries.
        /// </summary>
        public double DefaultScore { get; set; }

        /// <summary>
        /// Free text. It is null for codes that carry no suggested repair, so readers need to
        /// handle null.
        /// </summary>
        public string RehabMethod { get; set; }

        /// <summary>
        /// The other repair a code table may suggest, and the manhole tables' repairs of each
        /// component (bench, channel, chimney, cone and wall).
        /// </summary>
        public string AlternativeRehabMethod { get; set; }
        /// <summary>
        /// Returned by GetRehabMethod for component code B. None of the four seed builders set this
        /// field or any other component field, so for a seeded entry a component lookup returns
        /// null even when RehabMethod holds text. Only the default branch of the switch reads
        /// RehabMethod; a matched component never falls back to it.
        /// </summary>
        public string BenchRehabMethod { get; set; }
        /// <summary>
        /// Returned for component code C. That C is the argument to GetRehabMethod, not the defect
        /// Code "C" used in the PACP and MACP tables, so passing an entry's own Code as the
        /// component gives the channel field rather than the general repair.
        /// </summary>
        public string ChannelRehabMethod { get; set; }
        public string ChimneyExteriorRehabMethod { get; set; }
        /// <summary>
        /// Returned for CMI. A caller passing only "CM" matches no case and gets RehabMethod
        /// instead of either chimney field.
        /// </summary>
        public string ChimneyInteriorRehabMethod { get; set; }
        /// <summary>
        /// Returned for COE, the exterior half of the cone pair.
        /// </summary>
        public string ConeExteriorRehabMethod { get; set; }
        /// <summary>
        /// Returned for COI, the interior half of the cone pair.
        /// </summary>
        public string ConeInteriorRehabMethod { get; set; }
        /// <summary>
        /// Returned for WE. The wall codes are two letters long, so a bare "W" matches no case and
        /// goes to the default branch.
        /// </summary>
        public string WallExteriorRehabMethod { get; set; }
        /// <summary>
        /// Returned for WI, the last case in the switch.
        /// </summary>
        public string WallInteriorRehabMethod { get; set; }

        /// <summary>
        /// The repair for a manhole component, by its MACP code (B, C, CME, CMI, COE, COI, WE, WI,
        /// ignoring case); any other or blank code gives RehabMethod.
        /// </summary>
        public string GetRehabMethod(string sComponentID)
        {
            // The argument is normalized before matching. Null becomes an empty string,
            // surrounding whitespace is trimmed, and letters are upper-cased with the invariant
            // culture, so matching does not depend on the current thread culture. For example "
            // cmi " becomes "CMI" and selects the chimney interior field, while null, "" and "   "
            // all reach the default branch.
            switch ((sComponentID ?? "").Trim().ToUpperInvariant())
            {
                // Matching is on the whole normalized string, so "b" and " B " match here but
                // "BENCH" does not and falls through to RehabMethod.
                case "B": return BenchRehabMethod;
                // The single letter C is the channel component; it is checked only after
                // normalization, so "c" also lands here.
                case "C": return ChannelRehabMethod;
                // CME and CMI share the prefix CM, and there is no case for CM alone; each needs
                // its full three letters to select a chimney field.
                case "CME": return ChimneyExteriorRehabMethod;
                case "CMI": return ChimneyInteriorRehabMethod;
                // The cone pair follows the same E/I suffix rule as the chimney pair above it.
                case "COE": return ConeExteriorRehabMethod;
                case "COI": return ConeInteriorRehabMethod;
                // Exterior wall. A string with inner spaces, such as "W E", survives Trim
                // unchanged and matches nothing.
                case "WE": return WallExteriorRehabMethod;
                case "WI": return WallInteriorRehabMethod;
                // Any unmatched value returns the general RehabMethod, including null, empty text,
                // and defect codes passed by mistake. RehabMethod is itself null for many seed
                // entries, such as the grout and vermin codes, so callers can still receive null
                // from this branch.
                default: return RehabMethod;
            }
        }

        #region Clock Position Score

        /// <summary>
        /// Clock thresholds, one per level. Level n is the boundary above which GetScore returns n
        /// + 1. A value of zero or below means the level is not used.
        /// </summary>
        public double ClockPositionScore1 { get; set; }

        /// <summary>
        /// Level 2 clock threshold. A clock value above it returns 3, and a value at or below it
        /// lowers the fallback to 2 before level 1 is tried. No seed entry sets this level or level
        /// 1, so with the shipped tables the clock ladder only ever returns 3, 4 or 5.
        /// </summary>
        public double ClockPositionScore2 { get; set; }

        /// <summary>
        /// Level 3 clock threshold. Above it GetScore returns 4; at or below it the fallback drops
        /// to 3. Among the seed entries only PACP BTM sets it, at 2.
        /// </summary>
        public double ClockPositionScore3 { get; set; }

        /// <summary>
        /// Level 4 clock threshold, the first one GetScore tests on the clock path, where a reading
        /// above it returns 5. Among the seed entries only H sets it, at 2, in both the PACP and
        /// MACP tables.
        /// </summary>
        public double ClockPositionScore4 { get; set; }

        #endregion Clock Position Score

        #region Percentage Value Range Score

        /// <summary>
        /// Percentage thresholds, one per level, read the same way as the clock ones. Setting any
        /// of them above zero switches GetScore to percentage scoring and disables the clock
        /// thresholds for this code.
        /// </summary>
        public double PercentageValueScore1 { get; set; }

        /// <summary>
        /// Level 2 percentage threshold. Above it GetScore returns 3; at or below it the fallback
        /// becomes 2. It is the lowest band set for the deposit, obstruction, intruding-sealing and
        /// intruding-tap seeds (at 10), and for MML and PACP MWLS (at 30), so those codes never
        /// score below 2.
        /// </summary>
        public double PercentageValueScore2 { get; set; }

        /// <summary>
        /// Level 3 percentage threshold. Above it GetScore returns 4; at or below it the fallback
        /// becomes 3. The MACP line direction codes leave it at zero, so for them the ladder goes
        /// straight from level 4 to level 2 and never stops at band 3.
        /// </summary>
        public double PercentageValueScore3 { get; set; }

        /// <summary>
        /// Level 4 percentage threshold, tested first on the percentage path, where a reading above
        /// it returns 5 at once. PACP DFBI, DR and DTBR set only this level, so GetScore gives them
        /// 5 or 4 and nothing else.
        /// </summary>
        public double PercentageValueScore4 { get; set; }

        #endregion Percentage Value Range Score

                      

        /// <summary>
        /// Every new instance gets a fresh random UID. Two lists produced by separate calls to a
        /// seed method therefore never share keys, even for identical codes.
        /// </summary>
        public DefectCode()
        {
            // An object initializer runs after this constructor, so an explicit UID given in an
            // initializer replaces this value.
            UID = Guid.NewGuid();
        }


        /// <summary>
        /// Return score by percentage and clock position 
        /// </summary>
        /// <param name="rPercent">percent (0~100)</param>
        /// <param name="rClock">clock position (0~12)</param>
        /// <returns></returns>
        public double GetScore(double rPercent, double rClock)
        {
            // DefaultScore is only the fallback. As soon as any percentage or clock threshold on
            // this code is above zero, the result comes from those thresholds instead. A code with
            // DefaultScore 0 and thresholds set can therefore still score 1 to 5.
            double rTmpScore = DefaultScore;
            // Percentage thresholds take precedence. If even one PercentageValueScore is above
            // zero, this block always returns and the clock thresholds are never consulted,
            // whatever rClock is. A threshold of zero or below counts as not set, so a negative
            // threshold behaves exactly like an empty one.
            if (PercentageValueScore1 > 0
                || PercentageValueScore2 > 0
                || PercentageValueScore3 > 0
                || PercentageValueScore4 > 0)
            {
                // The checks run from the highest band down to the lowest, and the first threshold
                // the value exceeds ends the method. Each skipped or failed level lowers the
                // fallback to that level's score. When the loop falls through, rTmpScore holds the
                // score of the lowest band that is set. Reordering these blocks would change which
                // band wins.
                if (PercentageValueScore4 > 0)
                {
                    // The comparison is strict, so a value equal to a threshold falls into the
                    // band below it. With thresholds 10/20/30 (DAE and most obstruction codes), 30
                    // gives 4 and 30.1 gives 5. 20 gives 3, 10 gives 2, and 5 gives 2 because
                    // level 2 is the lowest band set.
                    if (rPercent > PercentageValueScore4) return 5;
                    else rTmpScore = 4;
                }
                // A band that is not set is skipped without touching rTmpScore, so gaps in the
                // thresholds are allowed. For DFBR in the MACP list (level 3 = 5, level 4 = 10):
                // 12 gives 5, 7 gives 4, and 5 or less gives 3.
                if (PercentageValueScore3 > 0)
                {
                    // This check is reached only after level 4 was not exceeded, so returning 4
                    // here is safe. With 10/20/30, a 25% reading fails level 4 (fallback 4) and
                    // then exceeds 20 here, returning 4. Exactly 20% does not exceed it, so the
                    // fallback moves to 3 and level 2 decides next.
                    if (rPercent > PercentageValueScore3) return 4;
                    else rTmpScore = 3;
                }
                // Nothing requires the thresholds to rise with the level; the order of the checks
                // alone decides the result. For the MACP line codes (LD, LL and so on: level 1 =
                // 10, level 2 = 20, level 4 = 20), 25 gives 5. 15 fails level 4, skips level 3,
                // fails level 2 (tmp = 2), then passes level 1 and returns 2. 10 or less gives 1.
                // Because level 4 and level 2 share 20, these codes never return 3 or 4.
                if (PercentageValueScore2 > 0)
                {
                    // On the 30/50/75 scale used by MML and PACP MWLS, 40% fails level 4 and level
                    // 3, then exceeds 30 here and returns 3. At 25% this check also fails, the
                    // fallback becomes 2, the unset level 1 is skipped, and the method returns 2.
                    if (rPercent > PercentageValueScore2) return 3;
                    else rTmpScore = 2;
                }
                // Level 1 is the last and lowest check. When it is set, a value at or below it
                // gives 1. For DFE in the PACP list (5/10/20/40): 50 gives 5, 25 gives 4, 15 gives
                // 3, 7 gives 2, and 5 or less gives 1.
                if (PercentageValueScore1 > 0)
                {
                    // A NaN reading compares false against every threshold, as does a negative
                    // one, so either falls through to the lowest band set. For PACP DFE that band
                    // gives 1, and for a 10/20/30 code it gives 2. Readings above 100 are not
                    // clamped; they simply exceed level 4 and return 5.
                    if (rPercent > PercentageValueScore1) return 2;
                    else rTmpScore = 1;
                }
                // The fallback is the score of the lowest band that is set, not DefaultScore. DAE
                // has DefaultScore 2 and its lowest band is level 2, so both happen to be 2. TBI
                // has DefaultScore 0, yet a 3% reading still returns 2.
                return rTmpScore;
            }

            // This block is reached only when no percentage threshold is set. It mirrors the
            // percentage ladder, but it is fed rClock and tests the ClockPositionScore fields.
            if (ClockPositionScore1 > 0
                || ClockPositionScore2 > 0
                || ClockPositionScore3 > 0
                || ClockPositionScore4 > 0)
            {
                // The same top-down ladder with strict comparisons. For H (level 4 = 2), a clock
                // span above 2 gives 5, and 2 or less gives 4. That replaces DefaultScore 5
                // whenever this path runs.
                if (ClockPositionScore4 > 0)
                {
                    // rClock uses the same strict greater-than as the percentage path. For H, a
                    // reading of 3 returns 5 and exactly 2 returns 4. rPercent plays no part here,
                    // because this branch runs only when no percentage threshold is set.
                    if (rClock > ClockPositionScore4) return 5;
                    else rTmpScore = 4;
                }

                // For BTM in the PACP list, only level 3 is set, at 2. A clock value above 2
                // returns 4, and 2 or less returns 3. Its DefaultScore of 3 is never used by this
                // method.
                if (ClockPositionScore3 > 0)
                {
                    // For BTM, a reading of 2.5 exceeds the level 3 threshold of 2 and returns 4.
                    // As on the percentage path, NaN or negative clock readings compare false and
                    // fall through to the lowest band set, which for BTM gives 3.
                    if (rClock > ClockPositionScore3) return 4;
                    else rTmpScore = 3;
                }

                // No seed entry sets the level 2 clock threshold, so with the shipped tables this
                // test is skipped and rTmpScore keeps the value left by level 3 or level 4.
                if (ClockPositionScore2 > 0)
                {
                    // Exceeding level 2 gives 3. Otherwise the fallback drops to 2, and level 1,
                    // if set, decides between 2 and 1.
                    if (rClock > ClockPositionScore2) return 3;
                    else rTmpScore = 2;
                }

                // Level 1 is the last clock check. When it is unset, the method returns whatever
                // value the lowest set band left in rTmpScore, for example 4 for H.
                if (ClockPositionScore1 > 0)
                {
                    // A clock value at or below level 1 gives the minimum of 1. A reading of
                    // exactly 0 lands here whenever level 1 is set above zero.
                    if (rClock > ClockPositionScore1) return 2;
                    else rTmpScore = 1;
                }
                // Like the percentage branch, this always returns, so a code with clock thresholds
                // never falls back to DefaultScore.
                return rTmpScore;
            }

            // Reached only when all eight thresholds are zero or below. The measured percentage
            // and clock values are then ignored entirely.
            return rTmpScore;
        }



        #region Get Seeds

        /// <summary>
        /// Builds the PACP code list. Each call creates new objects with new UIDs, so callers may
        /// modify the result without affecting later calls. Entries are in insertion order and not
        /// sorted. Some codes share a Description, for example C and CC, and KW and KD.
        /// </summary>
        public static List<DefectCode> GetPACPSeeds()
        {
            // A new list is built on every call and nothing is cached, so repeated calls allocate
            // the whole list again.
            var defects = new List<DefectCode>();

            // Codes starting with "A" are recorded as Construction with DefaultScore 0 and no
            // thresholds, so GetScore always returns 0 for them.
            defects.Add(new DefectCode() { Code = "ACB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Catch Basin" });
            // Access point codes appear only in the PACP table. The MACP builder has no entry
            // whose Code starts with A, so looking one up in that list finds nothing.
            defects.Add(new DefectCode() { Code = "ACBS", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Catch Basin with Sump" });
            // Like every A entry, ACOH has no RehabMethod, so GetRehabMethod returns null for it
            // whatever component code is passed.
            defects.Add(new DefectCode() { Code = "ACOH", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = " Cleanout House" });
            defects.Add(new DefectCode() { Code = "ACOM", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Cleanout Mainline" });
            defects.Add(new DefectCode() { Code = "ACOP", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Cleanout Property line" });
            defects.Add(new DefectCode() { Code = "ADP", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Discharge Point" });
            // AEP and ADP are Construction entries with DefaultScore 0 and no thresholds, so
            // neither rPercent nor rClock changes their score.
            defects.Add(new DefectCode() { Code = "AEP", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "End of Pipe" });
            defects.Add(new DefectCode() { Code = "AIN", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Access Point Inlet" });
            defects.Add(new DefectCode() { Code = "AJB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Junction Box" });
            defects.Add(new DefectCode() { Code = "AM", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Meter" });
            // AMH is one of the seventeen A entries at the head of the list; nothing in the
            // builder groups or indexes them beyond insertion order.
            defects.Add(new DefectCode() { Code = "AMH", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Manhole" });
            defects.Add(new DefectCode() { Code = "AOC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Special Chamber" });
            defects.Add(new DefectCode() { Code = "ASC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Access Point Siphon Chamber" });
            defects.Add(new DefectCode() { Code = "ATC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tee Connection" });
            defects.Add(new DefectCode() { Code = "AWA", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Wastewater Access Device" });
            defects.Add(new DefectCode() { Code = "AWW", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Wet Well" });
            defects.Add(new DefectCode() { Code = "AZ", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Access Point Other" });
            // B carries the same values in PACP and MACP, so it scores 4 from either list. With no
            // thresholds set, GetScore ignores the reading arguments for it.
            defects.Add(new DefectCode() { Code = "B", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Broken", RehabMethod = "Point Repair" });
            // BSV and BVV score the maximum of 5 outright, one step above plain B, and both
            // suggest Point Repair.
            defects.Add(new DefectCode() { Code = "BSV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Broken Soil Visible", RehabMethod = "Point Repair" });
            // BTL and BTM exist only in the PACP table. The MACP builder includes neither, so bolt
            // codes have no MACP entry at all.
            defects.Add(new DefectCode() { Code = "BTL", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Bolts Loose", RehabMethod = "Point Repair" });
            // BTM is the only PACP code here with a clock threshold, and only at level 3. GetScore
            // gives it 3 or 4 depending on whether the clock value exceeds 2.
            defects.Add(new DefectCode() { Code = "BTM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Bolts Missing", RehabMethod = "Point Repair", ClockPositionScore3 = 2 });
            defects.Add(new DefectCode() { Code = "BVV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Broken Void Visible", RehabMethod = "Point Repair" });
            // C and CC are identical apart from the code: both score 1 with Lining, here and again
            // in MACP.
            defects.Add(new DefectCode() { Code = "C", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Crack Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CC", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Crack Circumferential", RehabMethod = "Lining" });
            // The crack hinge codes score 2, 3 and 4 in step with their suffix. The fracture hinge
            // codes FH2 to FH4 further down score 3, 4 and 4 instead.
            defects.Add(new DefectCode() { Code = "CH2", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal Hinge, 2", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CH3", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal Hinge, 3", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CH4", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal Hinge, 4", RehabMethod = "Lining" });
            // CL, CM and CS keep the same scores in MACP, so every crack code gives the same
            // GetScore result from either list.
            defects.Add(new DefectCode() { Code = "CL", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Crack Multiple", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Crack Spiral", RehabMethod = "Lining" });
            // The attached and settled deposit codes share the 10/20/30 thresholds for levels 2 to
            // 4. Their DefaultScore therefore never affects GetScore.
            defects.Add(new DefectCode() { Code = "DAE", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Deposits Attached Encrustation", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // DAGS, DAR and DAZ copy DAE's values exactly, and the MACP table gives these four
            // attached-deposit codes the same values again, so they score alike in both lists.
            defects.Add(new DefectCode() { Code = "DAGS", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Deposits Attached Grease", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DAR", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Deposits Attached Ragging", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DAZ", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Attached Other", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // D, DB and DBFI are fixed scores of 4, 3 and 5 with Point Repair. The MACP table
            // holds identical entries for all three.
            defects.Add(new DefectCode() { Code = "D", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Deformed", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "DB", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Displaced Brick", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "DBFI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Inverse Curvature", RehabMethod = "Point Repair" });
            // DFBR and DFE use all four levels (5/10/20/40), so GetScore can return any score from
            // 1 to 5 for them.
            defects.Add(new DefectCode() { Code = "DFBR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Round", RehabMethod = "Point Repair", PercentageValueScore1 = 5, PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 40 });
            // Only level 4 is set at 10, so GetScore returns 5 above 10% and 4 at or below.
            // DefaultScore 5 is not used.
            defects.Add(new DefectCode() { Code = "DFBI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Inv.Curv", RehabMethod = "Point Repair", PercentageValueScore4 = 10 });
            // DFC has no thresholds here or in MACP, so it scores 5 for any deformation
            // percentage.
            defects.Add(new DefectCode() { Code = "DFC", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Creasing", RehabMethod = "Point Repair" });
            // The MACP DFE has DefaultScore 3 and no thresholds. A 15% reading gives 3 from both
            // lists (here it fails 40 and 20 and then exceeds 10), but 50% gives 5 here and still
            // 3 there.
            defects.Add(new DefectCode() { Code = "DFE", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Elliptical", RehabMethod = "Point Repair", PercentageValueScore1 = 5, PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 40 });
            // DI is a fixed 5 in both tables.
            defects.Add(new DefectCode() { Code = "DI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Dropped Invert", RehabMethod = "Point Repair" });
            // DR has DefaultScore 0, but with level 4 set at 5, GetScore returns 5 above 5% and 4
            // otherwise.
            defects.Add(new DefectCode() { Code = "DR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Deformed Rigid", RehabMethod = "Point Repair", PercentageValueScore4 = 5 });
            // DTBI is fixed at 5 with Point Repair; its round counterpart DTBR, two lines below,
            // is scored by percentage instead.
            defects.Add(new DefectCode() { Code = "DTBI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Brick Bulging Inverse Curvature", RehabMethod = "Point Repair" });
            // DTBR gives 5 above 10% and 4 at or below, despite DefaultScore 0. It carries no
            // RehabMethod.
            defects.Add(new DefectCode() { Code = "DTBR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Deformed Brick Bulging Round", PercentageValueScore4 = 10 });
            // MB is filed among the deformation codes, but it is a fixed 4 with no thresholds, and
            // the same entry appears in MACP.
            defects.Add(new DefectCode() { Code = "MB", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Missing Brick", RehabMethod = "Point Repair" });
            // The ingressed and settled deposit codes use DefaultScore 3 here and 0 in MACP. Both
            // lists set 10/20/30, so GetScore gives the same result for a given reading from
            // either list.
            defects.Add(new DefectCode() { Code = "DNF", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Ingressed Fine", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DNGV", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Ingressed Gravel", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DNZ", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Ingressed Other", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // DSC at 25% fails level 4 (30), exceeds level 3 (20) and returns 4; at 8% it fails
            // every set level and returns 2 from the level 2 fallback.
            defects.Add(new DefectCode() { Code = "DSC", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Compacted", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DSF", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Fine", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DSGV", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Gravel", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // DSS has no thresholds, unlike the other settled deposit codes, so it always scores
            // its DefaultScore of 5.
            defects.Add(new DefectCode() { Code = "DSS", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Sanitary", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "DSZ", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Other", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // Each fracture scores one step above the matching crack: FC 2 against C 1, FL 3
            // against CL 2, FS 3 against CS 2, and FM 4 against CM 3.
            defects.Add(new DefectCode() { Code = "FC", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Fracture Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FH2", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal Hinge, 2", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FH3", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal Hinge, 3", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FH4", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal Hinge, 4", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FL", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal", RehabMethod = "Lining" });
            // FM at 4 ties FH3 and FH4 for the highest fracture score; no fracture code reaches 5
            // in either table.
            defects.Add(new DefectCode() { Code = "FM", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Fracture Multiple", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Fracture Spiral", RehabMethod = "Lining" });
            // The grout codes are Miscellaneous, score 0 and have no RehabMethod, in both tables.
            // Pass, fail and unable-to-test variants all score the same, so GetScore gives no way
            // to tell those results apart.
            defects.Add(new DefectCode() { Code = "GRT", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout at a Location" });
            defects.Add(new DefectCode() { Code = "GTFJ", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Fail Joint" });
            defects.Add(new DefectCode() { Code = "GTFL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Fail Lateral" });
            defects.Add(new DefectCode() { Code = "GTPJ", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Pass Joint" });
            defects.Add(new DefectCode() { Code = "GTPL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Pass Lateral" });
            defects.Add(new DefectCode() { Code = "GTUJ", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Unable to Test Joint" });
            defects.Add(new DefectCode() { Code = "GTUL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Unable to Test Lateral" });
            // H carries level 4 = 2 on the clock scale. GetScore returns 5 above 2 and 4 at or
            // below, so its DefaultScore of 5 is only reached with no thresholds.
            defects.Add(new DefectCode() { Code = "H", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Hole", RehabMethod = "Point Repair", ClockPositionScore4 = 2 });
            // HSV and HVV are fixed at 5 with no clock threshold, unlike H, so they ignore rClock
            // entirely.
            defects.Add(new DefectCode() { Code = "HSV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Hole Soil Visible", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "HVV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Hole Void Visible", RehabMethod = "Point Repair" });
            // ID suggests Point Repair, while its location variants IDB to IDL suggest Lining; all
            // five score 3, and MACP repeats them unchanged.
            defects.Add(new DefectCode() { Code = "ID", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infil Dripper", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "IDB", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IDC", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IDJ", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IDL", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Lateral", RehabMethod = "Lining" });
            // Gusher codes score the maximum of 5. Across the infiltration codes the scores run
            // stain 1, weeper 2, dripper 3, runner 4 and gusher 5.
            defects.Add(new DefectCode() { Code = "IG", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infil Gusher", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGB", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGC", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGJ", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGL", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Lateral", RehabMethod = "Lining" });
            // Runner codes are fixed at 4 with Lining and match MACP exactly.
            defects.Add(new DefectCode() { Code = "IR", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infil Runner", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRB", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRC", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRJ", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRL", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Lateral", RehabMethod = "Lining" });
            // Stain codes are the lowest infiltration level at 1, yet they still carry Lining as
            // RehabMethod, so GetRehabMethod returns text for them.
            defects.Add(new DefectCode() { Code = "IS", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infil Stain", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISB", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISC", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISJ", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISL", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Lateral", RehabMethod = "Lining" });
            // The intruding sealing codes have DefaultScore 0 with 10/20/30 thresholds, so they
            // never score 0 through GetScore; the lowest result is 2.
            defects.Add(new DefectCode() { Code = "ISGT", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Grout", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // ISSR, ISSRB and ISSRH share 10/20/30 in both tables; of the sealing codes, only
            // ISSRL is set up differently between the two lists.
            defects.Add(new DefectCode() { Code = "ISSR", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "ISSRB", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring Broken", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "ISSRH", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring Hanging", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // ISSRL has no thresholds in this list, so it always scores 2. The MACP list gives the
            // same code thresholds and DefaultScore 0.
            defects.Add(new DefectCode() { Code = "ISSRL", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring Loose / Poorly Fitting", RehabMethod = "Service" });
            // ISZ suggests Service like the other sealing codes, and the MACP table holds the same
            // values.
            defects.Add(new DefectCode() { Code = "ISZ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Other", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // Weeper codes are fixed at 2 with Lining in both lists.
            defects.Add(new DefectCode() { Code = "IW", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infil Weeper", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWB", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWC", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWJ", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWL", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Lateral", RehabMethod = "Lining" });
            // The joint codes here score by size: Large 5, Medium 3 or 4, Small 2. The small codes
            // carry no RehabMethod, so GetRehabMethod returns null for them.
            defects.Add(new DefectCode() { Code = "JAL", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Joint Angular Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JAM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Joint Angular Medium", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "JAS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Joint Angular Small" });
            // JO has the same Description as JOL but scores 4 rather than 5, so it is the Code,
            // not the text, that decides the result.
            defects.Add(new DefectCode() { Code = "JO", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Offset Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JOL", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Joint Offset Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JOLD", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Joint Offset Large Defective", RehabMethod = "Point Repair" });
            // Medium offsets score 4 here and 3 in MACP; the defective variant JOMD follows the
            // same pattern.
            defects.Add(new DefectCode() { Code = "JOM", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Offset Medium LINING", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JOMD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Offset Medium Defective", RehabMethod = "Point Repair" });
            // Small offsets score 2 here but 0 in MACP, and carry no RehabMethod in either list.
            defects.Add(new DefectCode() { Code = "JOS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Joint Offset Small" });
            defects.Add(new DefectCode() { Code = "JOSD", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Joint Offset Small Defective" });
            // JSL scores 5 with Point Repair; JSM below scores 4 and suggests Lining instead.
            defects.Add(new DefectCode() { Code = "JSL", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Joint Separated Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JSM", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Separated Medium", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "JSS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Joint Seprated Small" });
            // KW and KD are both "Buckling Wall" at score 2, and KI covers inverse curvature at
            // the same score. All three match MACP and have no RehabMethod.
            defects.Add(new DefectCode() { Code = "KW", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Buckling Wall" });
            defects.Add(new DefectCode() { Code = "KD", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Buckling Wall" });
            defects.Add(new DefectCode() { Code = "KI", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Buckling Inverse Curvature" });
            // LFAC scores 0 with no RehabMethod, while the other lining features score 3 with
            // Point Repair. LFZ at the end of the group scores 0 but still suggests Point Repair.
            defects.Add(new DefectCode() { Code = "LFAC", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Lining Feature Abandoned Connection" });
            defects.Add(new DefectCode() { Code = "LFAS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Annular Space", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFB", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Blistered", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFCS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Service Cut Shifted", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFD", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Detached", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFDC", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Discoloration", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFDE", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Defective End", RehabMethod = "Point Repair" });
            // LFDL belongs to the run of lining features fixed at 3 with Point Repair, and MACP
            // repeats that run unchanged.
            defects.Add(new DefectCode() { Code = "LFDL", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Delaminating", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFOC", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Overcut Service", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFRS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Failure Resin slug", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFUC", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Undercut Service", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFW", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Wrinkled", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Lining Feature Other", RehabMethod = "Point Repair" });
            // The line direction codes here have a fixed score of 1. The MACP list scores them by
            // percentage instead.
            defects.Add(new DefectCode() { Code = "LD", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Down" });
            // Here the line codes ignore rPercent. The same 25% reading gives 1 from this list and
            // 5 from the MACP list, where these codes carry thresholds.
            defects.Add(new DefectCode() { Code = "LL", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Left" });
            defects.Add(new DefectCode() { Code = "LLD", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Left Down" });
            defects.Add(new DefectCode() { Code = "LLU", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Ling Left Up" });
            defects.Add(new DefectCode() { Code = "LR", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Right" });
            defects.Add(new DefectCode() { Code = "LRD", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Right Down" });
            defects.Add(new DefectCode() { Code = "LRU", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Right Up" });
            defects.Add(new DefectCode() { Code = "LU", DefaultScore = 1, DefectType = DefectCodeType.Construction, Description = "Line Up" });
            // MCU scores 4 although it is Miscellaneous; the other Miscellaneous M codes score 0
            // except the dye tests.
            defects.Add(new DefectCode() { Code = "MCU", DefaultScore = 4, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Camera Underwater" });
            // MDC appears only in this table; the MACP builder has no MDC entry.
            defects.Add(new DefectCode() { Code = "MDC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Discoloration" });
            defects.Add(new DefectCode() { Code = "MGO", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous General Observation" });
            defects.Add(new DefectCode() { Code = "MGP", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous General Photograph" });
            defects.Add(new DefectCode() { Code = "MJL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Pipe Joint Length Change" });
            defects.Add(new DefectCode() { Code = "MLC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Lining Change" });
            defects.Add(new DefectCode() { Code = "MMC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Material Change" });
            defects.Add(new DefectCode() { Code = "MSA", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Survey Abandoned" });
            defects.Add(new DefectCode() { Code = "MSC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Shape / Size Change" });
            // MWL suggests Point Repair despite DefaultScore 0, so GetRehabMethod can return text
            // for an entry that GetScore always rates 0.
            defects.Add(new DefectCode() { Code = "MWL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Water Level", RehabMethod = "Point Repair" });
            // MWLS is scored on the 30/50/75 scale. Above 75% gives 5, and 50% or less gives 3.
            defects.Add(new DefectCode() { Code = "MWLS", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Water Level Sag", RehabMethod = "Point Repair", PercentageValueScore2 = 30, PercentageValueScore3 = 50, PercentageValueScore4 = 75 });
            defects.Add(new DefectCode() { Code = "MWM", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Water Mark" });
            // The dye test pair scores 3 when the dye is not visible and 5 when it is, in both
            // tables.
            defects.Add(new DefectCode() { Code = "MYN", DefaultScore = 3, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Dye Test Not Visible" });
            defects.Add(new DefectCode() { Code = "MYV", DefaultScore = 5, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Dye Test Visible" });
            // MML uses 30/50/75 for levels 2 to 4. GetScore returns 2 at or below 30%, even though
            // DefaultScore is 3.
            defects.Add(new DefectCode() { Code = "MML", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Missing Mortar Large", PercentageValueScore2 = 30, PercentageValueScore3 = 50, PercentageValueScore4 = 75 });
            // MMM and MMS are fixed at 3 and 2 here, and only MML is scored by percentage. MACP
            // lowers MMS to 0.
            defects.Add(new DefectCode() { Code = "MMM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Missing Mortar Medium" });
            defects.Add(new DefectCode() { Code = "MMS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Missing Mortar Small" });
            // The obstruction codes share 10/20/30. OBI has no thresholds and always scores 5.
            defects.Add(new DefectCode() { Code = "OBB", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Brick or Masonry", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBC", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Through Connection", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // OBI gets 5 for any reading, so it outranks a 25% reading on another obstruction
            // code, which GetScore rates 4.
            defects.Add(new DefectCode() { Code = "OBI", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Obstruction Intruding Through Wall", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "OBJ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Wedged In The Joint", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBM", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Pipe Material in Invert", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBN", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Construction Debris", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBP", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction External Pipe or Cable", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBR", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Rocks", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBS", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Built Into Structure", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBZ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Other", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // Root ball codes are fixed at 5 here; MACP keeps only RBB at 5.
            defects.Add(new DefectCode() { Code = "RBB", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Roots Ball Barrel", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RBC", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Roots Ball Connection", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RBJ", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Roots Ball Joint", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RBL", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Roots Ball Lateral", RehabMethod = "Cleaning" });
            // Fine root codes carry no RehabMethod. RFB scores 2, and the connection, joint and
            // lateral variants score 1.
            defects.Add(new DefectCode() { Code = "RFB", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Fine Barrel" });
            defects.Add(new DefectCode() { Code = "RFC", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Roots Fine Connection" });
            defects.Add(new DefectCode() { Code = "RFJ", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Roots Fine Joint" });
            defects.Add(new DefectCode() { Code = "RFL", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Roots Fine Lateral" });
            // Medium roots score 4 for barrel and 3 for the rest, all with Cleaning. The tap root
            // codes below are one step lower: barrel 3, others 2.
            defects.Add(new DefectCode() { Code = "RMB", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Roots Medium Barrel", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RMC", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Medium Connection", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RMJ", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Medium Joint", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RML", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Medium Lateral", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTB", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Tap Barrel", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTC", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Tap Connection", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTJ", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Tap Joint", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTL", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Tap Lateral", RehabMethod = "Cleaning" });
            // Each point repair code has a D variant. The plain form scores 0 with no RehabMethod;
            // the defective form scores 4, and every one except RPMD suggests Point Repair.
            defects.Add(new DefectCode() { Code = "RPL", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Liner" });
            defects.Add(new DefectCode() { Code = "RPLD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repaie Liner Defective", RehabMethod = "Point Repair" });
            // RPM and RPMD exist only in this table; MACP has no mechanical sleeve entries.
            defects.Add(new DefectCode() { Code = "RPM", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Mechanical Sleeve" });
            defects.Add(new DefectCode() { Code = "RPMD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Mechanical Sleeve Defective" });
            defects.Add(new DefectCode() { Code = "RPP", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Patch" });
            defects.Add(new DefectCode() { Code = "RPPD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Patch Patch Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "RPR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Replacement" });
            defects.Add(new DefectCode() { Code = "RPRD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Replacement Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "RPZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Other" });
            defects.Add(new DefectCode() { Code = "RPZD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Other Defective", RehabMethod = "Point Repair" });
            // Surface damage scores in this group range from 0 to 5; SMW, SRC and SRP are the ones
            // fixed at 5.
            defects.Add(new DefectCode() { Code = "SAM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Damage Aggregate Missing", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SAP", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Damage Aggregate Projecting", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SAV", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Damage Aggregate Visible", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SCP", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Corrosion Metal Pipe", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SMW", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Surface Damage Missing Wall", RehabMethod = "Point Repair" });
            // SPP is present only in this table; the MACP builder has no SPP entry.
            defects.Add(new DefectCode() { Code = "SPP", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Surface Damage Itting/Corrosion", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SRC", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Surface Damage Reinforcement Cement", RehabMethod = "Point Repair" });
            // SRI and SSC are the lowest nonzero surface codes at 1, and SSC has no RehabMethod.
            defects.Add(new DefectCode() { Code = "SRI", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Surface Roughness Increased", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SRP", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Surface Reinforcement Projecting", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SRV", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Surface Damage Reinforcement Visible", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SSC", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Surface Spilling of Damage Coating" });
            defects.Add(new DefectCode() { Code = "SSS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Surface Damage Surface Spalling", RehabMethod = "Lining" });
            // SZ, SZM, SZC and SZZ score 0 yet suggest Lining. SZD at 3 is the only scored one of
            // the Z variants, and MACP has no SZD.
            defects.Add(new DefectCode() { Code = "SZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Other", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZM", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Mechanical", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZC", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Chemical Attack", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZD", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Damage Other Defective", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Not Evident", RehabMethod = "Lining" });
            // Tap codes exist only in this table; the MACP builder contains no entry starting with
            // T.
            defects.Add(new DefectCode() { Code = "TB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Break-in" });
            defects.Add(new DefectCode() { Code = "TBA", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Break-in Active" });
            defects.Add(new DefectCode() { Code = "TBB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Break-in Abandoned" });
            // TBC scores 0 yet suggests Point Repair, while the plain, active and abandoned
            // break-in entries carry no RehabMethod.
            defects.Add(new DefectCode() { Code = "TBC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Break-in Capped", RehabMethod = "Point Repair" });
            // The defective variants of break-in, drop, factory and rehabilitated taps score 3;
            // TSD, the saddle version, scores 0.
            defects.Add(new DefectCode() { Code = "TBD", DefaultScore = 3, DefectType = DefectCodeType.Construction, Description = "Tap Break-in Defective", RehabMethod = "Point Repair" });
            // The intruding tap codes score by percentage like the obstructions. Their other tap
            // variants have fixed scores of 0 or 3.
            defects.Add(new DefectCode() { Code = "TBI", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Break-in Intruding", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // TD and TDA suggest Point Repair at score 0, while TDB and TDC carry no RehabMethod.
            defects.Add(new DefectCode() { Code = "TD", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Drop", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "TDA", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Drop Active", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "TDB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Drop Abandoned" });
            defects.Add(new DefectCode() { Code = "TDC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Drop Capped" });
            defects.Add(new DefectCode() { Code = "TDD", DefaultScore = 3, DefectType = DefectCodeType.Construction, Description = "Tap Drop Defective", RehabMethod = "Point Repair" });
            // TDI has DefaultScore 3 where the other intruding taps have 0. With 10/20/30 set, it
            // scores exactly like them for every reading.
            defects.Add(new DefectCode() { Code = "TDI", DefaultScore = 3, DefectType = DefectCodeType.Construction, Description = "Tap Drop Intruding", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "TF", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Factory" });
            defects.Add(new DefectCode() { Code = "TFA", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Factory Active" });
            defects.Add(new DefectCode() { Code = "TFB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Factory Abandoned" });
            defects.Add(new DefectCode() { Code = "TFC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Factory Capped" });
            defects.Add(new DefectCode() { Code = "TFD", DefaultScore = 3, DefectType = DefectCodeType.Construction, Description = "Tap Factory Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "TFI", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Factory Intruding", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "TR", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Rehabilitated" });
            defects.Add(new DefectCode() { Code = "TRA", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Rehabilitated Active" });
            defects.Add(new DefectCode() { Code = "TRB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Rehabilitated Abandoned" });
            defects.Add(new DefectCode() { Code = "TRC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Rehabilitated Capped" });
            defects.Add(new DefectCode() { Code = "TRD", DefaultScore = 3, DefectType = DefectCodeType.Construction, Description = "Tap Rehabilitated Defective", RehabMethod = "Point Repair" });
            // TRI carries no RehabMethod, so GetRehabMethod returns null for it, although GetScore
            // can rate it up to 5.
            defects.Add(new DefectCode() { Code = "TRI", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Rehabilitated Intruding", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "TS", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Saddle" });
            defects.Add(new DefectCode() { Code = "TSA", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Saddle Active" });
            defects.Add(new DefectCode() { Code = "TSB", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Saddle Abandoned" });
            defects.Add(new DefectCode() { Code = "TSC", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Saddle Capped" });
            defects.Add(new DefectCode() { Code = "TSD", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Saddle Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "TSI", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Tap Saddle Intruding", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // Vermin codes score 2 for rats and 1 for cockroaches and others, none with a
            // RehabMethod, and MACP matches them.
            defects.Add(new DefectCode() { Code = "VC", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Vermin Cockroach" });
            defects.Add(new DefectCode() { Code = "VR", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Vermin Rat" });
            defects.Add(new DefectCode() { Code = "VZ", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Vermin Other" });
            // Weld features score 2, except multiple at 3 and other at 0, all with Lining, in both
            // tables.
            defects.Add(new DefectCode() { Code = "WFC", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Weld Feature Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFL", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Weld Feature Longitudinal", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Weld Feature Multiple", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Weld Feature Spiral", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Weld Feature Other", RehabMethod = "Lining" });
            // X and XP are the collapse codes, fixed at 5 with Point Repair in both tables.
            defects.Add(new DefectCode() { Code = "X", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "STRUCTURAL Collapse", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "XP", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Pipe Collapse", RehabMethod = "Point Repair" });
            // WL is appended last and does not follow the alphabetical order of the rest; nothing
            // here relies on the order.
            defects.Add(new DefectCode() { Code = "WL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Water Level" });

            // The caller owns the returned list; no reference to it is kept.
            return defects;
        }

        /// <summary>
        /// Builds the MACP code list in the same way as GetPACPSeeds, with new objects and UIDs on
        /// every call. Many codes are shared with PACP but carry different scores or thresholds, so
        /// the two lists are not interchangeable. The same Code value can score differently
        /// depending on which list it came from.
        /// </summary>
        public static List<DefectCode> GetMACPSeeds()
        {
            // Same construction as the PACP list; nothing is shared between the two lists or
            // between calls.
            var defects = new List<DefectCode>();

            // B, BSV and BVV match the PACP entries value for value; this table starts directly
            // with them.
            defects.Add(new DefectCode() { Code = "B", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Broken", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "BSV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Broken Soil Visible", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "BVV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Broken Void Visible", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "C", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Crack Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CC", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Crack Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CH2", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal Hinge, 2", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CH3", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal Hinge, 3", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CH4", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal Hinge, 4", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CL", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Crack Longitudinal", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Crack Multiple", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "CS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Crack Spiral", RehabMethod = "Lining" });
            // DAE here is identical to PACP, including DefaultScore 2, and the percentage
            // thresholds decide its score in both.
            defects.Add(new DefectCode() { Code = "DAE", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Deposits Attached Encrustation", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DAGS", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Deposits Attached Grease", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DAR", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Deposits Attached Ragging", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DAZ", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Attached Other", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "D", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Deformed", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "DB", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Displaced Brick", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "DBFI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Inverse Curvature", RehabMethod = "Point Repair" });
            // Unlike PACP, DFBR here uses only levels 3 (5%) and 4 (10%), so its lowest possible
            // GetScore is 3.
            defects.Add(new DefectCode() { Code = "DFBR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Round", RehabMethod = "Point Repair", PercentageValueScore3 = 5, PercentageValueScore4 = 10 });
            // DFBI has no threshold here, so it is a fixed 5, whereas PACP sets level 4 to 10 and
            // can return 4.
            defects.Add(new DefectCode() { Code = "DFBI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Inv.Curv", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "DFC", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Bulging Creasing", RehabMethod = "Point Repair" });
            // DFE is fixed at 3 in this table, while PACP scores it anywhere from 1 to 5 by
            // percentage.
            defects.Add(new DefectCode() { Code = "DFE", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Deformed Flexible Elliptical", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "DI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Dropped Invert", RehabMethod = "Point Repair" });
            // DR and DTBR carry no thresholds in this list, so they always score 0 here. The PACP
            // versions score 4 or 5.
            defects.Add(new DefectCode() { Code = "DR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Deformed Rigid" });
            defects.Add(new DefectCode() { Code = "DTBI", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Deformed Brick Bulging Inverse Curvature", RehabMethod = "Point Repair" });
            // DTBR carries no RehabMethod, and neither does DR above it in this table, although
            // PACP gives DR Point Repair.
            defects.Add(new DefectCode() { Code = "DTBR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Deformed Brick Bulging Round" });
            defects.Add(new DefectCode() { Code = "MB", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Missing Brick", RehabMethod = "Point Repair" });
            // The ingressed and settled deposit codes here have DefaultScore 0, but the 10/20/30
            // thresholds mean GetScore still returns 2 to 5.
            defects.Add(new DefectCode() { Code = "DNF", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Ingressed Fine", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // DNGV at 15% fails 30 and 20, exceeds 10 and returns 3, the same as the PACP entry
            // despite the different DefaultScore.
            defects.Add(new DefectCode() { Code = "DNGV", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Ingressed Gravel", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DNZ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Ingressed Other", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DSC", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Compacted", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DSF", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Fine", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DSGV", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Gravel", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "DSZ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Deposits Settled Other", RehabMethod = "Cleaning", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // The crack and fracture codes in this table match PACP value for value.
            defects.Add(new DefectCode() { Code = "FC", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Fracture Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FH2", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal Hinge, 2", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FH3", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal Hinge, 3", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FH4", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal Hinge, 4", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FL", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Fracture Longitudinal", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FM", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Fracture Multiple", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "FS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Fracture Spiral", RehabMethod = "Lining" });
            // The grout codes repeat the PACP entries unchanged.
            defects.Add(new DefectCode() { Code = "GRT", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout at a Location" });
            defects.Add(new DefectCode() { Code = "GTFJ", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Fail Joint" });
            defects.Add(new DefectCode() { Code = "GTFL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Fail Lateral" });
            defects.Add(new DefectCode() { Code = "GTPJ", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Pass Joint" });
            defects.Add(new DefectCode() { Code = "GTPL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Pass Lateral" });
            defects.Add(new DefectCode() { Code = "GTUJ", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Unable to Test Joint" });
            defects.Add(new DefectCode() { Code = "GTUL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Grout Test Unable to Test Lateral" });
            // Same clock threshold as the PACP H, so H scores identically in both lists.
            defects.Add(new DefectCode() { Code = "H", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Hole", RehabMethod = "Point Repair", ClockPositionScore4 = 2 });
            defects.Add(new DefectCode() { Code = "HSV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Hole Soil Visible", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "HVV", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Hole Void Visible", RehabMethod = "Point Repair" });
            // The infiltration codes match PACP exactly, including ID's Point Repair against
            // Lining for its variants.
            defects.Add(new DefectCode() { Code = "ID", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infil Dripper", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "IDB", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IDC", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IDJ", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IDL", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Infiltration Dripper Lateral", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IG", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infil Gusher", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGB", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGC", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGJ", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IGL", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Infiltration Gusher Lateral", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IR", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infil Runner", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRB", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRC", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRJ", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IRL", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Infiltration Runner Lateral", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IS", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infil Stain", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISB", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISC", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISJ", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "ISL", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Infiltration Stain Lateral", RehabMethod = "Lining" });
            // Matches PACP ISGT exactly, so a given reading scores the same from either list.
            defects.Add(new DefectCode() { Code = "ISGT", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Grout", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "ISSR", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "ISSRB", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring Broken", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "ISSRH", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring Hanging", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // Here ISSRL scores by percentage, with a minimum of 2, instead of a fixed 2.
            defects.Add(new DefectCode() { Code = "ISSRL", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Sealing Ring Loose / Poorly Fitting", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "ISZ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Intruding Sealing Material Other", RehabMethod = "Service", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "IW", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infil Weeper", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWB", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Barrel", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWC", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Connection", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWJ", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Joint", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "IWL", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Infiltration Weeper Lateral", RehabMethod = "Lining" });
            // The joint codes here have lower default scores than in PACP; for example JAL is 4
            // and JOS is 0.
            defects.Add(new DefectCode() { Code = "JAL", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Angular Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JAM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Joint Angular Medium", RehabMethod = "Lining" });
            // JAS is 0 here against 2 in PACP. JAL, JOL, JOLD and JSL drop from 5 to 4, and JOM,
            // JOMD and JSM drop from 4 to 3.
            defects.Add(new DefectCode() { Code = "JAS", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Joint Angular Small" });
            defects.Add(new DefectCode() { Code = "JO", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Offset Large", RehabMethod = "Point Repair" });
            // JO and JOL share their Description and both score 4 here, so in this table they give
            // the same result.
            defects.Add(new DefectCode() { Code = "JOL", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Offset Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JOLD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Offset Large Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JOM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Joint Offset Medium LINING", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JOMD", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Joint Offset Medium Defective", RehabMethod = "Point Repair" });
            // JOS and JOSD score 0 with no RehabMethod, so GetScore rates them 0 for any reading.
            defects.Add(new DefectCode() { Code = "JOS", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Joint Offset Small" });
            defects.Add(new DefectCode() { Code = "JOSD", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Joint Offset Small Defective" });
            defects.Add(new DefectCode() { Code = "JSL", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Joint Separated Large", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "JSM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Joint Separated Medium", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "JSS", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Joint Seprated Small" });
            // The buckling codes are unchanged from PACP.
            defects.Add(new DefectCode() { Code = "KW", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Buckling Wall" });
            defects.Add(new DefectCode() { Code = "KD", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Buckling Wall" });
            defects.Add(new DefectCode() { Code = "KI", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Buckling Inverse Curvature" });
            // The lining feature codes are unchanged from PACP, including LFAC and LFZ at 0.
            defects.Add(new DefectCode() { Code = "LFAC", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Lining Feature Abandoned Connection" });
            defects.Add(new DefectCode() { Code = "LFAS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Annular Space", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFB", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Blistered", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFCS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Service Cut Shifted", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFD", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Detached", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFDC", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Discoloration", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFDE", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Defective End", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFDL", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Delaminating", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFOC", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Overcut Service", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFRS", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Failure Resin slug", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFUC", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Undercut Service", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFW", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Lining Feature Wrinkled", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "LFZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Lining Feature Other", RehabMethod = "Point Repair" });
            // Level 2 and level 4 are both 20 and level 3 is unset. GetScore returns 5 above 20%,
            // 2 above 10%, and 1 otherwise; 3 and 4 never occur. The same holds for every line
            // direction code below.
            defects.Add(new DefectCode() { Code = "LD", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Down", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            // LL at 12% exceeds level 1 and returns 2; at exactly 10% it returns 1; at 21% it
            // exceeds level 4 and returns 5.
            defects.Add(new DefectCode() { Code = "LL", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Left", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            defects.Add(new DefectCode() { Code = "LLD", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Left Down", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            defects.Add(new DefectCode() { Code = "LLU", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Ling Left Up", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            defects.Add(new DefectCode() { Code = "LR", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Right", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            defects.Add(new DefectCode() { Code = "LRD", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Right Down", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            defects.Add(new DefectCode() { Code = "LRU", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Right Up", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            defects.Add(new DefectCode() { Code = "LU", DefaultScore = 0, DefectType = DefectCodeType.Construction, Description = "Line Up", PercentageValueScore1 = 10, PercentageValueScore2 = 20, PercentageValueScore4 = 20 });
            // MCU scores 4 here too, and this table has no MDC entry after it.
            defects.Add(new DefectCode() { Code = "MCU", DefaultScore = 4, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Camera Underwater" });
            defects.Add(new DefectCode() { Code = "MGO", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous General Observation" });
            defects.Add(new DefectCode() { Code = "MGP", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous General Photograph" });
            defects.Add(new DefectCode() { Code = "MJL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Pipe Joint Length Change" });
            defects.Add(new DefectCode() { Code = "MLC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Lining Change" });
            defects.Add(new DefectCode() { Code = "MMC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Material Change" });
            defects.Add(new DefectCode() { Code = "MSA", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Survey Abandoned" });
            defects.Add(new DefectCode() { Code = "MSC", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Shape / Size Change" });
            // MWL suggests Point Repair at score 0, as in PACP.
            defects.Add(new DefectCode() { Code = "MWL", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Water Level", RehabMethod = "Point Repair" });
            // MWLS has no thresholds in this list, so it always scores 0. The PACP version uses
            // the 30/50/75 scale.
            defects.Add(new DefectCode() { Code = "MWLS", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Water Level Sag", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "MWM", DefaultScore = 0, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Water Mark" });
            defects.Add(new DefectCode() { Code = "MYN", DefaultScore = 3, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Dye Test Not Visible" });
            defects.Add(new DefectCode() { Code = "MYV", DefaultScore = 5, DefectType = DefectCodeType.Miscellaneous, Description = "Miscellaneous Dye Test Visible" });
            // Same 30/50/75 scale as PACP. At or below 30% the result is 2, not the DefaultScore
            // of 3.
            defects.Add(new DefectCode() { Code = "MML", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Missing Mortar Large", PercentageValueScore2 = 30, PercentageValueScore3 = 50, PercentageValueScore4 = 75 });
            defects.Add(new DefectCode() { Code = "MMM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Missing Mortar Medium" });
            // MMS is 0 here against 2 in PACP, while MMM stays at 3.
            defects.Add(new DefectCode() { Code = "MMS", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Missing Mortar Small" });
            defects.Add(new DefectCode() { Code = "OBB", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Brick or Masonry", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBC", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Through Connection", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            // OBI is a fixed 5 here as in PACP, while the surrounding obstruction codes use
            // 10/20/30.
            defects.Add(new DefectCode() { Code = "OBI", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Obstruction Intruding Through Wall", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "OBJ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Wedged In The Joint", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBM", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Pipe Material in Invert", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBN", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Construction Debris", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBP", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction External Pipe or Cable", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBR", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Rocks", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBS", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Built Into Structure", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "OBZ", DefaultScore = 0, DefectType = DefectCodeType.OnM, Description = "Obstruction Other", RehabMethod = "Point Repair", PercentageValueScore2 = 10, PercentageValueScore3 = 20, PercentageValueScore4 = 30 });
            defects.Add(new DefectCode() { Code = "RBB", DefaultScore = 5, DefectType = DefectCodeType.OnM, Description = "Roots Ball Barrel", RehabMethod = "Cleaning" });
            // Root ball scores differ from PACP: barrel stays 5, while connection, joint and
            // lateral drop to 4.
            defects.Add(new DefectCode() { Code = "RBC", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Roots Ball Connection", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RBJ", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Roots Ball Joint", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RBL", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Roots Ball Lateral", RehabMethod = "Cleaning" });
            // The fine, medium and tap root codes that follow match PACP.
            defects.Add(new DefectCode() { Code = "RFB", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Fine Barrel" });
            defects.Add(new DefectCode() { Code = "RFC", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Roots Fine Connection" });
            defects.Add(new DefectCode() { Code = "RFJ", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Roots Fine Joint" });
            defects.Add(new DefectCode() { Code = "RFL", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Roots Fine Lateral" });
            defects.Add(new DefectCode() { Code = "RMB", DefaultScore = 4, DefectType = DefectCodeType.OnM, Description = "Roots Medium Barrel", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RMC", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Medium Connection", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RMJ", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Medium Joint", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RML", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Medium Lateral", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTB", DefaultScore = 3, DefectType = DefectCodeType.OnM, Description = "Roots Tap Barrel", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTC", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Tap Connection", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTJ", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Tap Joint", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RTL", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Roots Tap Lateral", RehabMethod = "Cleaning" });
            defects.Add(new DefectCode() { Code = "RPL", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Liner" });
            // This table has no RPM or RPMD; the remaining point repair pairs match PACP.
            defects.Add(new DefectCode() { Code = "RPLD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repaie Liner Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "RPP", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Patch" });
            defects.Add(new DefectCode() { Code = "RPPD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Patch Patch Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "RPR", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Replacement" });
            defects.Add(new DefectCode() { Code = "RPRD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Replacement Defective", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "RPZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Point Repair Other" });
            defects.Add(new DefectCode() { Code = "RPZD", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Point Repair Other Defective", RehabMethod = "Point Repair" });
            // SAM and SAV scores differ from PACP (4 and 2 here, 3 and 3 there).
            defects.Add(new DefectCode() { Code = "SAM", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Surface Damage Aggregate Missing", RehabMethod = "Lining" });
            // SAP stays at 3 in both lists.
            defects.Add(new DefectCode() { Code = "SAP", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Damage Aggregate Projecting", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SAV", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Surface Damage Aggregate Visible", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SCP", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Surface Corrosion Metal Pipe", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SMW", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Surface Damage Missing Wall", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SRC", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Surface Damage Reinforcement Cement", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SRI", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Surface Roughness Increased", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SRP", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Surface Reinforcement Projecting", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SRV", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description = "Surface Damage Reinforcement Visible", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "SSC", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description = "Surface Spilling of Damage Coating" });
            defects.Add(new DefectCode() { Code = "SSS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Surface Damage Surface Spalling", RehabMethod = "Lining" });
            // SZ, SZM, SZC and SZZ score 0 with Lining, and no SZD follows them in this table.
            defects.Add(new DefectCode() { Code = "SZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Other", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZM", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Mechanical", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZC", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Chemical Attack", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "SZZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Surface Damage Not Evident", RehabMethod = "Lining" });
            // The vermin codes match PACP.
            defects.Add(new DefectCode() { Code = "VC", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Vermin Cockroach" });
            defects.Add(new DefectCode() { Code = "VR", DefaultScore = 2, DefectType = DefectCodeType.OnM, Description = "Vermin Rat" });
            defects.Add(new DefectCode() { Code = "VZ", DefaultScore = 1, DefectType = DefectCodeType.OnM, Description = "Vermin Other" });
            // The weld codes match PACP.
            defects.Add(new DefectCode() { Code = "WFC", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Weld Feature Circumferential", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFL", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Weld Feature Longitudinal", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFM", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description = "Weld Feature Multiple", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFS", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description = "Weld Feature Spiral", RehabMethod = "Lining" });
            defects.Add(new DefectCode() { Code = "WFZ", DefaultScore = 0, DefectType = DefectCodeType.Structural, Description = "Weld Feature Other", RehabMethod = "Lining" });
            // The collapse codes stay at 5 in both tables.
            defects.Add(new DefectCode() { Code = "X", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "STRUCTURAL Collapse", RehabMethod = "Point Repair" });
            defects.Add(new DefectCode() { Code = "XP", DefaultScore = 5, DefectType = DefectCodeType.Structural, Description = "Pipe Collapse", RehabMethod = "Point Repair" });

            // The caller owns the returned list.
            return defects;
        }

        /// <summary>
        /// Get EU-NVF pipe fault Codes.
        /// </summary>
        /// <returns></returns>
        public static List<DefectCode> GetEUPipeCodes()
        {
            // A new list with fresh UIDs on every call. The comment groups inside are labels only
            // and are not stored on the entries.
            var peipeDefects = new List<DefectCode>()
            {
                //structures
                new DefectCode{ Code = "BAA", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description="Deformation", RehabMethod = "Point Repair" },
                new DefectCode{Code = "BAB", DefaultScore = 2, DefectType = DefectCodeType.Structural, Description="Crack", RehabMethod = "Lining"},
                new DefectCode{Code = "BAC", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description="Breakup/collapse", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAD", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description="Defective brickwork or masonry units ", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAE", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description="missing mortar", RehabMethod = "Lining"},
                new DefectCode{Code = "BAF", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description="Surface degradation", RehabMethod = "Lining"},
                new DefectCode{Code = "BAG", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description="Penetrating connection", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAI", DefaultScore = 3, DefectType = DefectCodeType.Structural, Description="Exposed seal", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAJ", DefaultScore = 4, DefectType = DefectCodeType.Structural, Description="Assembly movement", RehabMethod = "Lining"},
                new DefectCode{Code = "BAK", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="Coating defect", RehabMethod = "Lining"},
                new DefectCode{Code = "BAH", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="Defective connection", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BCB", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="Faulty repair", RehabMethod = "Lining"},
                new DefectCode{Code = "BCC", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="collector curvature", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAM", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="Welding fault", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAN", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="Porous pipe", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAO", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="Ground visiable", RehabMethod = "Point Repair"},
                new DefectCode{Code = "BAP", DefaultScore = 1, DefectType = DefectCodeType.Structural, Description="void visiable", RehabMethod = "Point Repair"},

                //in story
                new DefectCode{Code= "BBA", DefaultScore=2, Description="Roots", DefectType=DefectCodeType.OnM, RehabMethod="Cleaning"},
                new DefectCode{Code= "BBB", DefaultScore=2, Description="Member deposits", DefectType=DefectCodeType.OnM, RehabMethod="Cleaning"},
                new DefectCode{Code= "BBC", DefaultScore=1, Description="Adherent deposits (Fine)", DefectType=DefectCodeType.OnM, RehabMethod="Cleaning"},
                new DefectCode{Code= "BBD", DefaultScore=1, Description="Adherent deposits (Sand)", DefectType=DefectCodeType.OnM, RehabMethod="Cleaning"},
                new DefectCode{ Code = "BBE", DefaultScore=0, Description="Obstacles", DefectType=DefectCodeType.OnM, RehabMethod="Point Repair", PercentageValueScore2=10, PercentageValueScore3=20, PercentageValueScore4 = 30},
                new DefectCode{Code= "BBF", DefaultScore=3, Description="Infiltration", DefectType=DefectCodeType.OnM, RehabMethod="Point Repair"},
                new DefectCode{Code= "BBG", DefaultScore=3, Description="Exfiltration", DefectType=DefectCodeType.OnM, RehabMethod="Point Repair"},
                new DefectCode{Code= "BBH", DefaultScore=2, Description="Vermin Rat", DefectType=DefectCodeType.OnM},

                //Pipework and protrusions
                new DefectCode{Code = "BCA", DefaultScore=0, Description="Connection", DefectType=DefectCodeType.Construction},
                new DefectCode{Code = "BCB", DefaultScore=0, Description="Spot repair", DefectType=DefectCodeType.Construction},
                new DefectCode{Code = "BCC", DefaultScore=0, Description="Manifold curvature", DefectType=DefectCodeType.Construction},
                new DefectCode{Code = "BCD", DefaultScore=0, Description="Start node", DefectType=DefectCodeType.Construction},
                new DefectCode{Code = "BCE", DefaultScore=0, Description="End node", DefectType=DefectCodeType.Construction},

                //Miscellaneous
                new DefectCode{Code = "BDA", DefaultScore=0, Description="General photography", DefectType=DefectCodeType.Miscellaneous},
                new DefectCode{Code = "BDB", DefaultScore=0, Description="General remark", DefectType=DefectCodeType.Miscellaneous},
                new DefectCode{Code = "BDC", DefaultScore=0, Description="Inspection completed before arrival node", DefectType=DefectCodeType.Miscellaneous},
                new DefectCode{Code = "BDD", DefaultScore=0, Description="Water level", DefectType=DefectCodeType.Miscellaneous},
                new DefectCode{Code = "BDE", DefaultScore=0, Description="Flow from an incoming pipe", DefectType=DefectCodeType.Miscellaneous},
                new DefectCode{Code = "BDF", DefaultScore=0, Description="Atmosphere within the pipeline", DefectType=DefectCodeType.Miscellaneous},
                new DefectCode{Code = "BDG", DefaultScore=0, Description="Loss of visibility", DefectType=DefectCodeType.Miscellaneous},
        };
            // Entries keep their declared order, so a first-match lookup by Code returns the
            // Structural entry before the later one with the same code.
            return peipeDefects;

        }

        /// <summary>
        /// Get EU-NVF manhole fault Codes.
        /// </summary>
        /// <returns></returns>
        public static List<DefectCode> GetEUManholeCodes()
        {
            // Returned directly with new objects on every call; nothing is shared between calls.
            return new List<DefectCode>()
            {
                //structures
                new DefectCode{Code = "DAB", DefaultScore=1, DefectType = DefectCodeType.Structural,Description="Crack", RehabMethod = "Lining"},
                new DefectCode{Code = "DAC", DefaultScore=3, DefectType = DefectCodeType.Structural, Description="Missing wall", RehabMethod = "Lining"},
                new DefectCode{Code = "DAH", DefaultScore=3, DefectType = DefectCodeType.Structural, Description="Defective connection", RehabMethod = "Point Repair"},
                new DefectCode{Code = "DAJ", DefaultScore=4, DefectType = DefectCodeType.Structural, Description="Assembly movement", RehabMethod = "Point Repair"},
                new DefectCode{Code = "DAQ", DefaultScore=4, DefectType = DefectCodeType.Structural, Description="Defective descent system", RehabMethod = "Point Repair"},
                new DefectCode{Code = "DBA", DefaultScore=3, DefectType=DefectCodeType.OnM, Description="Roots", RehabMethod="Cleaning"},
                new DefectCode{Code = "DBF", DefaultScore=3, DefectType=DefectCodeType.OnM, Description="Infiltration", RehabMethod="Point Repair"},

            };
        }



        #endregion Get Seeds

    }
}
