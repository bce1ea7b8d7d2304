/*
 * Shows a countdown number and a row of battery icons cloned from a template into a UIGrid. Each
 * SetBatteryAmount call replaces the whole row, and an amount of 0 just clears it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace ValedoHome
{
    public class GUIPanel_Tadasana : ManagerBehaviour<GUIPanel_Tadasana>
    {
        [SerializeField]
        UILabel m_labelCountDown;
        [SerializeField]
        UIGrid m_UIGridBatteryContainer;

        [SerializeField]
        GUIbattery_Tadasana guiBatteryTemplate;

        List<GUIbattery_Tadasana> guiBatteryList = new List<GUIbattery_Tadasana>();

        public void SetCountDown(int number)
        {
            m_labelCountDown.text = number.ToString();
        }

        public void SetBatteryAmount(int amount)
        {
            ResetBatteries();
            // The template is switched on only while cloning, so the clones start active while the
            // template itself stays hidden.
            guiBatteryTemplate.gameObject.SetActive(true);
            for (int i = 0; i < amount; i++) 
            {
                GUIbattery_Tadasana battery = guiBatteryTemplate.CreateNewGUIbattery_Tadasana ("Battery" + i.ToString());
                guiBatteryList.Add(battery);
            }
            guiBatteryTemplate.gameObject.SetActive(false);
            m_UIGridBatteryContainer.Reposition();
        }

        void ResetBatteries()
        {
            foreach (var item in guiBatteryList) 
            {
                // Detaching comes first because Destroy is deferred to the end of the frame.
                // Otherwise the grid's Reposition in the same call would still lay out the old
                // icons.
                item.transform.parent = null;
                Destroy(item.gameObject);
            }
            guiBatteryList.Clear();
        }
    }

}//end of namespace
