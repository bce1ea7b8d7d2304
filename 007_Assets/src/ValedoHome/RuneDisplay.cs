/*
 * Shows matched runes as sprites in a row of slots. SetMatchSize removes the slots beyond the
 * round's rune count, ClearAll hides every sprite between rounds, and SetSprite fills one slot and
 * runs that slot's trigger action list when one is set.
 */
using UnityEngine;

namespace ValedoHome
{
    [AddComponentMenu("ValedoHome/Gameplay/SnitchGame/RuneDisplay")]
    public class RuneDisplay : MonoBehaviour
    {
        public UISprite[] m_sprites;
        public GameObject[] m_tiggerActionList = new GameObject[6];
        public WidgetAnchor m_widgetAnchor;
        public GameObject m_activateActionList;
        public GameObject m_deactivateActionList;

        public void SetRuneUIVisible(bool show)
        {
            ActionListManager.Execute(show ? m_activateActionList : m_deactivateActionList  ,false, false);
        }

        public void SetMatchSize(int size)
        {
            ClearAll();
            // Slots from index size onward are switched off and detached from their container
            // through the sprite's parent object. A later call with a larger size does not bring
            // them back.
            for (int i = size; i < m_sprites.Length; i++)
            {
                if (m_sprites[i] != null)
                {
                    m_sprites[i].transform.parent.gameObject.SetActive(false);
                    m_sprites[i].transform.parent.parent = null;
                }
            }
            // Calls HierarchyChanged on the anchor after the detach, when an anchor is set.
            if (m_widgetAnchor != null)
            {
                m_widgetAnchor.HierarchyChanged();
            }
        }

        public void ClearAll()
        {
            for (int i = 0; i < m_sprites.Length; ++i)
            {
                if (m_sprites[i] != null)
                {
                    m_sprites[i].gameObject.SetActive(false);
                }
            }
        }

        public void SetSprite(int index, string spriteName, Color color)
        {
            if (index < m_sprites.Length && m_sprites[index] != null)
            {
                m_sprites[index].color = color;
                m_sprites[index].spriteName = spriteName;
                m_sprites[index].gameObject.SetActive(true);
            }

            // Without a trigger action list the slot is simply shown. Otherwise that slot's list
            // is executed.
            if (m_tiggerActionList[index] == null)
            {
                m_sprites[index].gameObject.SetActive(true);
            }
            else
            {
                ActionListManager.Execute(m_tiggerActionList[index], false, true);
            }
        }
    }
}
