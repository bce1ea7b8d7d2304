/*
 * Declares a public class with no members, so its instances carry no data or behavior.
 */
namespace Belletro.IMUSensorAPI.ValedoHome.Facade.MovementMonitoringXML
{
    public class MovementRestrictionRules
    {
    }        
}
