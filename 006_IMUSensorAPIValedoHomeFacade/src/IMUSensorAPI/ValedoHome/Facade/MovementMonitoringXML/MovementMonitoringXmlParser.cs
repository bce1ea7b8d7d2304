/*
 * Reads movement restriction rules from an XML resource embedded in the executing assembly and
 * turns them into per-sensor smoothness and isolation thresholds plus MPI settings. The
 * constructor loads the document once. Each CreateRuleSet call then queries it for one movement
 * box, sub movement and mode, keeps the rules whose difficulty list includes the given level, and
 * replaces the three public results. Rules are combined field by field by taking the smallest
 * nonzero threshold, with zero meaning unset. Problems in the XML values are only logged, so no
 * rule is rejected because of its values.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using Belletro.IMUSensorAPI.Infrastructure;
using Belletro.IMUSensorAPI.Infrastructure.Logging;
using Belletro.IMUSensorAPI.MovementMonitoring;

namespace Belletro.IMUSensorAPI.ValedoHome.Facade.MovementMonitoringXML
{
    public class MovementMonitoringXmlParser
    {
        /// <summary>
        /// Keyed by the combined rule, with the sensor as the value, so finding the rule for one
        /// sensor means scanning the entries. CreateRuleSet adds at most one entry each for Trunk
        /// and Pelvis. It also swaps in a new dictionary on every call, so a reference taken
        /// earlier keeps the old contents.
        /// </summary>
        public Dictionary<SmoothnessRule, PossibleRuleSensorValues> SmoothnessRuleSet;
        /// <summary>
        /// Same layout as SmoothnessRuleSet, with up to three entries: Trunk, Pelvis and Relative.
        /// </summary>
        public Dictionary<IsolationRule, PossibleRuleSensorValues> IsolationRuleSet;
        /// <summary>
        /// Static because the static rule builders log through it. Each constructor call overwrites
        /// it, so every instance logs through the logger of the parser constructed last.
        /// </summary>
        private static ILogger logger;
        /// <summary>
        /// Null after construction. CreateRuleSet always assigns it, either a default MPI or the
        /// one deserialized from the mode's MPI node.
        /// </summary>
        public MPI MPISettings { get; set; }

        /// <summary>
        /// Filled once by the constructor and afterwards only read by the XPath queries in
        /// CreateRuleSet.
        /// </summary>
        private readonly XmlDocument doc = new XmlDocument();

        /// <summary>
        /// Constructor for MovementMonitoringXmlParser class. Sets the logger and loads the movement restriction rules.
        /// </summary>
        /// <param name="loggerInstance">Logger instance reference.</param>
        public MovementMonitoringXmlParser(ILogger loggerInstance)
        {
            logger = loggerInstance;
            // Never throws out of the constructor, because LoadMovementMonitoringXml catches every
            // exception.
            LoadMovementMonitoringXml();

            // Empty until CreateRuleSet runs, so a caller reading them before that sees no rules.
            SmoothnessRuleSet = new Dictionary<SmoothnessRule, PossibleRuleSensorValues>();
            IsolationRuleSet = new Dictionary<IsolationRule, PossibleRuleSensorValues>();
        }

        /// <summary>
        /// Loads a stream from the movementRestrictionRules.xml file to access the restriction rules
        /// </summary>
        private void LoadMovementMonitoringXml()
        {
            try
            {
                // The resource is found by a substring of its manifest name, so any embedded
                // resource whose name contains the text qualifies.
                var files = Assembly.GetExecutingAssembly().GetManifestResourceNames();

                var fileName = "";
                // The loop does not stop at the first match, so when several names contain the
                // text, the last one in the returned order is loaded.
                foreach (var file in files)
                {
                    if (file.Contains("MovementRestrictionRules"))
                    {
                        fileName = file;
                    }
                }

                // If no name matched, fileName keeps its initial value and the resource lookup
                // ends in an exception, which the catch below logs.
                using (var reader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName)))
                {
                    // The whole resource is read into memory and parsed at once, so malformed XML
                    // throws here and is caught below.
                    doc.LoadXml(reader.ReadToEnd());
                }
                logger.Info("Movement Monitoring XML successfully loaded");
            }
            catch (Exception e)
            {
                // Every failure, including malformed XML, is logged at Info level and swallowed,
                // so the parser is still constructed and later queries run against whatever the
                // document holds.
                logger.Info("Error loading Movement Monitoring XML file " + e);
            }
        }

        /// <summary>
        /// Evaluates all rule nodes of the xml for the given movement box, sub movement and mode
        /// and creates the smoothness and isolation rule sets and the MPI settings from them.
        /// </summary>
        public void CreateRuleSet(string movBox, string subMovement, string movMode, int level)
        {
            // All three results are replaced before any query, so nothing from a previous call
            // survives, even when this call finds no rules.
            SmoothnessRuleSet = new Dictionary<SmoothnessRule, PossibleRuleSensorValues>();
            IsolationRuleSet = new Dictionary<IsolationRule, PossibleRuleSensorValues>();
            MPISettings = new MPI();
            // The names are spliced into single-quoted XPath literals, so they must not contain an
            // apostrophe. Matching is exact and case-sensitive, and the leading // finds the
            // movement box at any depth in the document.
            var trunkSmoothnessRules = doc.SelectNodes("//MovementBox[@name='" + movBox + "']/SubMovement[@name='" + subMovement +
                                                "']/Mode[@name='" + movMode + "']/Rule[@name='Smoothness' and @sensor='Trunk']");
            var pelSmoothnessRules = doc.SelectNodes("//MovementBox[@name='" + movBox + "']/SubMovement[@name='" + subMovement +
                                                "']/Mode[@name='" + movMode + "']/Rule[@name='Smoothness' and @sensor='Pelvis']");
            var trunkIsoRules = doc.SelectNodes("//MovementBox[@name='" + movBox + "']/SubMovement[@name='" + subMovement +
                                                "']/Mode[@name='" + movMode + "']/Rule[@name='Isolation' and @sensor='Trunk']");
            var plIsoRules = doc.SelectNodes("//MovementBox[@name='" + movBox + "']/SubMovement[@name='" + subMovement +
                                                "']/Mode[@name='" + movMode + "']/Rule[@name='Isolation' and @sensor='Pelvis']");
            // In XPath "and" binds tighter than "or", so this selects Isolation rules for either
            // relative sensor ordering. Rules of both orderings are then combined together into
            // the single Relative entry.
            var relIsoRules = doc.SelectNodes("//MovementBox[@name='" + movBox + "']/SubMovement[@name='" + subMovement +
                                                "']/Mode[@name='" + movMode + "']/Rule[@name='Isolation' and @sensor='RelativePelvisTrunk' or @name='Isolation' and @sensor='RelativeTrunkPelvis']");
            // Only the first matching MPI node is used. Without one, MPISettings stays the default
            // instance created above.
            var mpi = doc.SelectSingleNode("//MovementBox[@name='" + movBox + "']/SubMovement[@name='" + subMovement +
                                                "']/Mode[@name='" + movMode + "']/MPI");
            if(mpi != null)
              MPISettings = mpi.OuterXml.DeSerialize<MPI>();

            // A sensor gets an entry as soon as at least one rule node exists for it. If nodes
            // exist but none applies to the level, the entry is still added with every threshold
            // zero.
            if (trunkSmoothnessRules != null && trunkSmoothnessRules.Count > 0)
            {
                // One combined rule comes back for all trunk smoothness nodes, however many there
                // are.
                var trunkSmoothnessRuleSet = CreateSmoothnessRule(trunkSmoothnessRules, level);
                SmoothnessRuleSet.Add(trunkSmoothnessRuleSet, PossibleRuleSensorValues.Trunk);
            }
            if (pelSmoothnessRules != null && pelSmoothnessRules.Count > 0)
            {
                var pelvisSmoothnessRuleSet = CreateSmoothnessRule(pelSmoothnessRules, level);
                SmoothnessRuleSet.Add(pelvisSmoothnessRuleSet, PossibleRuleSensorValues.Pelvis);
            }
            if (trunkIsoRules != null && trunkIsoRules.Count > 0)
            {
                // Only the isolation branches log that rules were found; the smoothness branches
                // add their entries silently.
                logger.Info("found iso rules for trunk");
                var trunkIsoRuleSet = CreateIsolationRule(trunkIsoRules, level);
                IsolationRuleSet.Add(trunkIsoRuleSet, PossibleRuleSensorValues.Trunk);
            }
            if (plIsoRules != null && plIsoRules.Count > 0)
            {
                logger.Info("found iso rules for pelvis");
                var pelvisIsoRuleSet = CreateIsolationRule(plIsoRules, level);
                IsolationRuleSet.Add(pelvisIsoRuleSet, PossibleRuleSensorValues.Pelvis);
            }
            if (relIsoRules != null && relIsoRules.Count > 0)
            {
                logger.Info("found iso rules for relative");
                var relativeIsoRuleSet = CreateIsolationRule(relIsoRules, level);
                IsolationRuleSet.Add(relativeIsoRuleSet, PossibleRuleSensorValues.Relative);
            }
        }

        /// <summary>
        /// Creates an isolation rule with several threshold according to data given
        /// </summary>
        private static IsolationRule CreateIsolationRule(XmlNodeList allIsolationRulesNodes, int level)
        {
            // All-zero result, returned when no node applies to the level. Zero is the unset
            // marker that the combine step skips.
            var combinedIsolationRules = new IsolationRule {
                                                              SagittalMildThresholdPos = 0, SagittalMediumThresholdPos = 0, SagittalSevereThresholdPos = 0,
                                                              SagittalMildThresholdNeg = 0, SagittalMediumThresholdNeg = 0, SagittalSevereThresholdNeg = 0,
                                                              LateralMildThresholdPos = 0, LateralMediumThresholdPos = 0, LateralSevereThresholdPos = 0,
                                                              LateralMildThresholdNeg = 0, LateralMediumThresholdNeg = 0, LateralSevereThresholdNeg = 0,
                                                              AxialMildThresholdPos = 0, AxialMediumThresholdPos = 0, AxialSevereThresholdPos = 0,
                                                              AxialMildThresholdNeg = 0, AxialMediumThresholdNeg = 0, AxialSevereThresholdNeg = 0
                                                          };

            var allAppliedIsoRules = new List<IsolationRule>();

            // Every node is validated and mapped before the level filter, so rules meant for other
            // levels still produce log messages.
            for (var i = 0; i < allIsolationRulesNodes.Count; i++)
            {
                Rule thisDeserializedRule;
                Rule.Deserialize(allIsolationRulesNodes[i].OuterXml, out thisDeserializedRule);

                // Only logged. A null plane falls to the default case of the switch below and
                // leaves every threshold zero, so the rule contributes nothing when combined.
                if (thisDeserializedRule.plane == null)
                {
                    logger.Info("Missing plane for isolation rule!");
                }
                // Created fresh for each node with every threshold zero, so the fields its plane
                // does not cover stay unset.
                var criticalRuleSet = new IsolationRule
                {
                    SagittalMildThresholdPos = 0,
                    SagittalMediumThresholdPos  = 0,
                    SagittalSevereThresholdPos  = 0,
                    SagittalMildThresholdNeg = 0,
                    SagittalMediumThresholdNeg = 0,
                    SagittalSevereThresholdNeg = 0,
                    LateralMildThresholdPos = 0,
                    LateralMediumThresholdPos = 0,
                    LateralSevereThresholdPos = 0,
                    LateralMildThresholdNeg = 0,
                    LateralMediumThresholdNeg = 0,
                    LateralSevereThresholdNeg = 0,
                    AxialMildThresholdPos = 0,
                    AxialMediumThresholdPos = 0,
                    AxialSevereThresholdPos = 0,
                    AxialMildThresholdNeg = 0,
                    AxialMediumThresholdNeg = 0,
                    AxialSevereThresholdNeg = 0
                };
                // These checks only log, and the value is used as given. The comparisons are >=,
                // so equal values such as mild 20 and medium 20 also trigger the message.
                if (thisDeserializedRule.mildValue >= thisDeserializedRule.mediumValue)
                {
                    logger.Info("Error in MovementRestrictionRules.xml: Isolation Mild Value > Medium Value " + thisDeserializedRule.sensor + " " + thisDeserializedRule.plane);
                }
                if (thisDeserializedRule.mediumValue >= thisDeserializedRule.severeValue)
                {
                    logger.Info("Error in MovementRestrictionRules.xml: Isolation Medium Value > Severe Value " + thisDeserializedRule.sensor + " " + thisDeserializedRule.plane);
                }
                // The lower bound checked for isolation mild values is 10; the smoothness builder
                // checks 50.
                if (thisDeserializedRule.mildValue < 10)
                {
                    logger.Info("Error in MovementRestrictionRules.xml: Isolation Mild Value is too small: " + thisDeserializedRule.sensor + " " + thisDeserializedRule.plane);
                }
                // Each plane name copies the rule's mild, medium and severe values into the Pos
                // and Neg fields of the axes it covers. Flexion and Extension set only one
                // direction: Pos for Flexion, Neg for Extension.
                switch (thisDeserializedRule.plane)
                {
                    // Covers all eighteen thresholds, the same values in both directions on every
                    // axis.
                    case "All":
                        criticalRuleSet.SagittalMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.SagittalMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdNeg = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdNeg = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "Sagittal":
                        criticalRuleSet.SagittalMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.SagittalMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "AllButSagittal":
                        criticalRuleSet.LateralMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdNeg = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    // Only the Neg sagittal fields; the Pos side stays zero, so a separate Flexion
                    // rule can set it.
                    case "Extension":
                        criticalRuleSet.SagittalMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "Flexion":
                        criticalRuleSet.SagittalMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdPos = thisDeserializedRule.severeValue;
                        break;
                    // Sets exactly the same fields as AllButSagittal, so this plane gives neither
                    // sagittal direction a threshold.
                    case "AllButFlexion":
                        criticalRuleSet.LateralMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdNeg = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "Lateral":
                        criticalRuleSet.LateralMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "AllButLateral":
                        criticalRuleSet.SagittalMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.SagittalMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdNeg = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "Twist":
                        criticalRuleSet.AxialMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.AxialMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.AxialMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.AxialSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    case "AllButTwist":
                        criticalRuleSet.SagittalMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.SagittalMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.SagittalMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.SagittalSevereThresholdNeg = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdPos = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdPos = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdPos = thisDeserializedRule.severeValue;
                        criticalRuleSet.LateralMildThresholdNeg = thisDeserializedRule.mildValue;
                        criticalRuleSet.LateralMediumThresholdNeg = thisDeserializedRule.mediumValue;
                        criticalRuleSet.LateralSevereThresholdNeg = thisDeserializedRule.severeValue;
                        break;
                    // Covers names that match no case, since the matching is case-sensitive, and a
                    // null plane. They leave every threshold zero, but the rule can still be added
                    // below and is then ignored when combined.
                    default:
                        logger.Info("Unknown plane " + thisDeserializedRule.plane);
                        break;

                }

                // The rule is kept only if its difficulty list includes the level, or it has no
                // list; see AppliedForLevel.
                if (AppliedForLevel(thisDeserializedRule, level))
                {
                    allAppliedIsoRules.Add(criticalRuleSet);
                }
            }
            // Checked before combining, because the combine step starts from the first list
            // element and would throw on an empty list.
            if (allAppliedIsoRules.Count == 0)
            {
                logger.Info("no isolation rule for applied difficulty");
                return combinedIsolationRules;
            }

            // Example: a Sagittal rule 20/30/40 followed by an All rule 15/35/50 gives sagittal
            // 15/30/40 in both directions. Lateral and axial become 15/35/50, because the first
            // rule's zero fields there are taken from the second rule.
            combinedIsolationRules = CombineAllIsolationRulesToOne(allAppliedIsoRules);

            return combinedIsolationRules;
        }

        /// <summary>
        /// Creates a Smoothness Rule from the list of existing rules according to the given data level
        /// </summary>
        /// <param name="allSmoothnessRulesNodes">List of all available smoothness rules</param>
        /// <param name="level">applied level of the exercise</param>
        private static SmoothnessRule CreateSmoothnessRule(XmlNodeList allSmoothnessRulesNodes, int level)
        {
            // All-zero fallback for when no rule applies to the level. The smoothness rule has no
            // plane fields, so the plane attribute is used here only in log messages.
            var combinedSmoothnessRules = new SmoothnessRule { AngularVelocityMildThreshold = 0, AngularVelocityMediumThreshold = 0, AngularVelocitySevereThreshold = 0 };

            var allAppliedSMRules = new List<SmoothnessRule>();

            // Unlike the isolation builder, a rule object is created only for nodes that apply to
            // the level, but every node is still validated and logged.
            for (var i = 0; i < allSmoothnessRulesNodes.Count; i++)
            {
                Rule thisDeserializedRule;
                Rule.Deserialize(allSmoothnessRulesNodes[i].OuterXml, out thisDeserializedRule);
                if (thisDeserializedRule.mildValue >= thisDeserializedRule.mediumValue)
                {
                    logger.Info("Error in MovementRestrictionRules.xml: Smoothness Mild Value > Medium Value " + thisDeserializedRule.sensor + " " + thisDeserializedRule.plane);
                }
                if (thisDeserializedRule.mediumValue >= thisDeserializedRule.severeValue)
                {
                    logger.Info("Error in MovementRestrictionRules.xml: Smoothness Medium Value > Severe Value " + thisDeserializedRule.sensor + " " + thisDeserializedRule.plane);
                }
                // These checks only log. The >= comparisons fire on equal values too, for example
                // mild 80 with medium 80, and mild values under 50 are kept as they are.
                if (thisDeserializedRule.mildValue < 50)
                {
                    logger.Info("Error in MovementRestrictionRules.xml: Smoothness Mild Value is too small: " + thisDeserializedRule.sensor + " " + thisDeserializedRule.plane);
                }
                if (AppliedForLevel(thisDeserializedRule, level))
                {
                    var criticalRuleSet = new SmoothnessRule
                    {
                        AngularVelocityMildThreshold = thisDeserializedRule.mildValue,
                        AngularVelocityMediumThreshold = thisDeserializedRule.mediumValue,
                        AngularVelocitySevereThreshold = thisDeserializedRule.severeValue
                    };

                    allAppliedSMRules.Add(criticalRuleSet);
                }
            }
            if (allAppliedSMRules.Count == 0)
            {
                logger.Info("no smoothness rule for applied difficulty");
                return combinedSmoothnessRules;
            }

            // Example: applicable rules 60/90/120 and 80/85/0 combine to 60/85/120. The second
            // rule's zero severe value is ignored, and each threshold takes its own minimum.
            combinedSmoothnessRules = CombineAllSmoothnessRulesToOne(allAppliedSMRules);

            return combinedSmoothnessRules;
        }

        /// <summary>
        /// Creates one combined rule set (Smoothness).
        /// This function picks the lowest value as threshold as of all of them (worst case), to not allow any other lower silhouette movements to pass when only one is requested.
        /// </summary>
        private static SmoothnessRule CombineAllSmoothnessRulesToOne(IList<SmoothnessRule> allRules)
        {
            // Callers guarantee at least one element. The first rule is the starting point, and a
            // single rule is returned as it is.
            var count = allRules.Count;

            var smoothnessRuleSet = allRules[0];

            // The three thresholds are taken independently, so the result can mix values from
            // different rules.
            for (var i = 1; i < count; i++)
            {
                // take threshold only if it is set
                if (allRules[i].AngularVelocityMildThreshold != 0)
                {
                    // A zero in the running result counts as unset, so the first nonzero value
                    // replaces it even when larger: 0 then 70 gives 70, and a later 90 leaves 70.
                    // A negative value counts as set and, being the smallest, would win.
                    if (smoothnessRuleSet.AngularVelocityMildThreshold == 0 || allRules[i].AngularVelocityMildThreshold < smoothnessRuleSet.AngularVelocityMildThreshold)
                    {
                        smoothnessRuleSet.AngularVelocityMildThreshold = allRules[i].AngularVelocityMildThreshold;
                    }
                }
                if (allRules[i].AngularVelocityMediumThreshold != 0)
                {
                    if (smoothnessRuleSet.AngularVelocityMediumThreshold == 0 || allRules[i].AngularVelocityMediumThreshold < smoothnessRuleSet.AngularVelocityMediumThreshold)
                    {
                        smoothnessRuleSet.AngularVelocityMediumThreshold = allRules[i].AngularVelocityMediumThreshold;
                    }
                }
                if (allRules[i].AngularVelocitySevereThreshold != 0)
                {
                    if (smoothnessRuleSet.AngularVelocitySevereThreshold == 0 || allRules[i].AngularVelocitySevereThreshold < smoothnessRuleSet.AngularVelocitySevereThreshold)
                    {
                        smoothnessRuleSet.AngularVelocitySevereThreshold = allRules[i].AngularVelocitySevereThreshold;
                    }
                }
            }

            return smoothnessRuleSet;
        }

        /// <summary>
        /// Creates one combined rule set.
        /// This function picks the lowest value as threshold as of all of them (worst case), to not allow any other lower silhouette movements to pass when only one is requested.
        /// </summary>
        /// <param name="allRules">List of all isolation rule sets</param>
        private static IsolationRule CombineAllIsolationRulesToOne(IList<IsolationRule> allRules)
        {
            // Same scheme as the smoothness combine, applied to all eighteen fields: the smallest
            // nonzero value per field, with zero treated as unset. The first rule is the starting
            // point; callers guarantee the list is not empty.
            var count = allRules.Count;

            var combinedIsolationRuleSet = allRules[0];

            // Pos and Neg fields are combined separately. A Flexion rule 20/30/40 and an Extension
            // rule 25/35/45 therefore give sagittal Pos 20/30/40 and Neg 25/35/45, with neither
            // affecting the other.
            for (var i = 1; i < count; i++)
            {
                // take threshold only if it is set
                if (allRules[i].SagittalMildThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.SagittalMildThresholdPos == 0 || allRules[i].SagittalMildThresholdPos < combinedIsolationRuleSet.SagittalMildThresholdPos)
                    {
                        combinedIsolationRuleSet.SagittalMildThresholdPos = allRules[i].SagittalMildThresholdPos;
                    }
                }
                if (allRules[i].SagittalMildThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.SagittalMildThresholdNeg == 0 || allRules[i].SagittalMildThresholdNeg < combinedIsolationRuleSet.SagittalMildThresholdNeg)
                    {
                        combinedIsolationRuleSet.SagittalMildThresholdNeg = allRules[i].SagittalMildThresholdNeg;
                    }
                }

                if (allRules[i].SagittalMediumThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.SagittalMediumThresholdPos == 0 || allRules[i].SagittalMediumThresholdPos < combinedIsolationRuleSet.SagittalMediumThresholdPos)
                    {
                        combinedIsolationRuleSet.SagittalMediumThresholdPos = allRules[i].SagittalMediumThresholdPos;
                    }
                }
                if (allRules[i].SagittalMediumThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.SagittalMediumThresholdNeg == 0 || allRules[i].SagittalMediumThresholdNeg < combinedIsolationRuleSet.SagittalMediumThresholdNeg)
                    {
                        combinedIsolationRuleSet.SagittalMediumThresholdNeg = allRules[i].SagittalMediumThresholdNeg;
                    }
                }

                if (allRules[i].SagittalSevereThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.SagittalSevereThresholdPos == 0 || allRules[i].SagittalSevereThresholdPos < combinedIsolationRuleSet.SagittalSevereThresholdPos)
                    {
                        combinedIsolationRuleSet.SagittalSevereThresholdPos = allRules[i].SagittalSevereThresholdPos;
                    }
                }
                if (allRules[i].SagittalSevereThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.SagittalSevereThresholdNeg == 0 || allRules[i].SagittalSevereThresholdNeg < combinedIsolationRuleSet.SagittalSevereThresholdNeg)
                    {
                        combinedIsolationRuleSet.SagittalSevereThresholdNeg = allRules[i].SagittalSevereThresholdNeg;
                    }
                }
                // Lateral fields follow the same pattern. A rule whose plane does not cover
                // lateral has zeros here and leaves the running values unchanged.
                if (allRules[i].LateralMildThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.LateralMildThresholdPos == 0 || allRules[i].LateralMildThresholdPos < combinedIsolationRuleSet.LateralMildThresholdPos)
                    {
                        combinedIsolationRuleSet.LateralMildThresholdPos = allRules[i].LateralMildThresholdPos;
                    }
                }
                if (allRules[i].LateralMildThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.LateralMildThresholdNeg == 0 || allRules[i].LateralMildThresholdNeg < combinedIsolationRuleSet.LateralMildThresholdNeg)
                    {
                        combinedIsolationRuleSet.LateralMildThresholdNeg = allRules[i].LateralMildThresholdNeg;
                    }
                }

                if (allRules[i].LateralMediumThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.LateralMediumThresholdPos == 0 || allRules[i].LateralMediumThresholdPos < combinedIsolationRuleSet.LateralMediumThresholdPos)
                    {
                        combinedIsolationRuleSet.LateralMediumThresholdPos = allRules[i].LateralMediumThresholdPos;
                    }
                }
                if (allRules[i].LateralMediumThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.LateralMediumThresholdNeg == 0 || allRules[i].LateralMediumThresholdNeg < combinedIsolationRuleSet.LateralMediumThresholdNeg)
                    {
                        combinedIsolationRuleSet.LateralMediumThresholdNeg = allRules[i].LateralMediumThresholdNeg;
                    }
                }

                if (allRules[i].LateralSevereThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.LateralSevereThresholdPos == 0 || allRules[i].LateralSevereThresholdPos < combinedIsolationRuleSet.LateralSevereThresholdPos)
                    {
                        combinedIsolationRuleSet.LateralSevereThresholdPos = allRules[i].LateralSevereThresholdPos;
                    }
                }
                if (allRules[i].LateralSevereThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.LateralSevereThresholdNeg == 0 || allRules[i].LateralSevereThresholdNeg < combinedIsolationRuleSet.LateralSevereThresholdNeg)
                    {
                        combinedIsolationRuleSet.LateralSevereThresholdNeg = allRules[i].LateralSevereThresholdNeg;
                    }
                }
                // Axial fields likewise. Only the planes Twist, All, AllButSagittal, AllButFlexion
                // and AllButLateral put nonzero values here.
                if (allRules[i].AxialMildThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.AxialMildThresholdPos == 0 || allRules[i].AxialMildThresholdPos < combinedIsolationRuleSet.AxialMildThresholdPos)
                    {
                        combinedIsolationRuleSet.AxialMildThresholdPos = allRules[i].AxialMildThresholdPos;
                    }
                }
                if (allRules[i].AxialMildThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.AxialMildThresholdNeg == 0 || allRules[i].AxialMildThresholdNeg < combinedIsolationRuleSet.AxialMildThresholdNeg)
                    {
                        combinedIsolationRuleSet.AxialMildThresholdNeg = allRules[i].AxialMildThresholdNeg;
                    }
                }

                if (allRules[i].AxialMediumThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.AxialMediumThresholdPos == 0 || allRules[i].AxialMediumThresholdPos < combinedIsolationRuleSet.AxialMediumThresholdPos)
                    {
                        combinedIsolationRuleSet.AxialMediumThresholdPos = allRules[i].AxialMediumThresholdPos;
                    }
                }
                if (allRules[i].AxialMediumThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.AxialMediumThresholdNeg == 0 || allRules[i].AxialMediumThresholdNeg < combinedIsolationRuleSet.AxialMediumThresholdNeg)
                    {
                        combinedIsolationRuleSet.AxialMediumThresholdNeg = allRules[i].AxialMediumThresholdNeg;
                    }
                }

                if (allRules[i].AxialSevereThresholdPos != 0)
                {
                    if (combinedIsolationRuleSet.AxialSevereThresholdPos == 0 || allRules[i].AxialSevereThresholdPos < combinedIsolationRuleSet.AxialSevereThresholdPos)
                    {
                        combinedIsolationRuleSet.AxialSevereThresholdPos = allRules[i].AxialSevereThresholdPos;
                    }
                }
                if (allRules[i].AxialSevereThresholdNeg != 0)
                {
                    if (combinedIsolationRuleSet.AxialSevereThresholdNeg == 0 || allRules[i].AxialSevereThresholdNeg < combinedIsolationRuleSet.AxialSevereThresholdNeg)
                    {
                        combinedIsolationRuleSet.AxialSevereThresholdNeg = allRules[i].AxialSevereThresholdNeg;
                    }
                }
            }
            // Fields set only by the first rule pass through unchanged, because the result started
            // from that rule.
            return combinedIsolationRuleSet;
        }

        /// <summary>
        /// Checks if an individual rule is applicable for the applied level
        /// </summary>
        /// <param name="rule">Rule to check</param>
        /// <param name="level">data level</param>
        private static bool AppliedForLevel(Rule rule, int level)
        {
            // An absent difficulty attribute makes the rule apply to every level.
            var appForDifStrings = rule.applyForDifficulty;
            var appForDif = new List<int>();
            var result = false;

            if (appForDifStrings != null)
            {
                // Each digit character is read as its own level and every other character is
                // skipped. "1,3" gives levels 1 and 3, while "12" gives 1 and 2, so a level above
                // 9 can match only a rule with no difficulty attribute.
                foreach (var character in appForDifStrings)
                {
                    if (char.IsDigit(character))
                    {
                        // The parsed short is widened to int when added to the list, so the
                        // comparison with level below is between two ints.
                        var appForDifLevel = short.Parse(character.ToString(CultureInfo.InvariantCulture));
                        appForDif.Add(appForDifLevel);
                    }
                }
            }
            else
            {
                result = true;
            }


            // A non-null attribute with no digits leaves the list empty, so the result stays false
            // and the rule applies to no level.
            for (var i = 0; i < appForDif.Count; i++)
            {
                var rawRuleLevel = appForDif[i];
                // The loop keeps going after a match; the result only ever changes from false to
                // true.
                if (rawRuleLevel.Equals(level)) { result = true; }


            }

            return result;
        }
    }
}
