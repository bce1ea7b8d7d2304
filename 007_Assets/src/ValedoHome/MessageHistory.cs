/*
 * Stores message strings for the player: one global list and one list for each village exercise
 * group. Both getters hand back the stored lists themselves, so callers read and add messages in
 * place and every change stays in this object.
 */
namespace ValedoHome
{
using System;
using System.Collections.Generic;
using UnityEngine;

[SerializeAll()]
public class MessageHistory
{
#region Members
    /// <summary>
    /// Every list is created where it is declared, so none is null after construction.
    /// </summary>
    [SerializeField]
    private List<String> m_GlobalMessages = new List<String>();

    [SerializeField]
    private List<String> m_DistrictFlexion = new List<String>();

    [SerializeField]
    private List<String> m_DistrictTwist = new List<String>();

    [SerializeField]
    private List<String> m_DistrictPelvis = new List<String>();

    [SerializeField]
    private List<String> m_DistrictSpecial = new List<String>();

    [SerializeField]
    private List<String> m_DistrictKneeling = new List<String>();

    [SerializeField]
    private List<String> m_DistrictSitting = new List<String>();
#endregion
    public List<String> GetGlobalMessages()
    {
        return m_GlobalMessages;
    }

    /// <summary>
    /// Each named VillageExerciseGroup value maps to its own list. Any other value falls back to
    /// the Flexion list, so its messages end up mixed with Flexion's.
    /// </summary>
    public List<String> GetDistrictMessages(ExerciseManager.VillageExerciseGroup group)
    {
        switch (group)
        {
            case ExerciseManager.VillageExerciseGroup.Flexion:
                return m_DistrictFlexion;

            case ExerciseManager.VillageExerciseGroup.Twist:
                return m_DistrictTwist;

            case ExerciseManager.VillageExerciseGroup.Pelvis:
                return m_DistrictPelvis;

            case ExerciseManager.VillageExerciseGroup.Special:
                return m_DistrictSpecial;

            case ExerciseManager.VillageExerciseGroup.Kneeling:
                return m_DistrictKneeling;

            case ExerciseManager.VillageExerciseGroup.Sitting:
                return m_DistrictSitting;

            default:
                return m_DistrictFlexion;
        }
    }
};

}
