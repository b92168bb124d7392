/*
 * Shows the maintenance gauge levels on three UI bars. While enabled it listens to
 * BusMaintenance.onGaugeLevelChange, scales the matching fill along x and switches that gauge's
 * effects on once its level reaches 1.
 */
using UnityEngine;

public class ServiceStationController : MonoBehaviour
{

    public RectTransform ElectricGaugeFill;
    public RectTransform WaterGaugeFill;
    public RectTransform AirGaugeFill;

    public GameObject[] ElectricGaugeFXs;
    public GameObject[] WaterGaugeFXs;
    public GameObject[] AirGaugeFXs;

    private void OnEnable()
    {
        // Subscribing here and unsubscribing in OnDisable means a disabled station gets no updates
        // and the static event keeps no handler to it.
        BusMaintenance.onGaugeLevelChange += UpdateGaugeLevel;
    }

    private void OnDisable()
    {
        BusMaintenance.onGaugeLevelChange -= UpdateGaugeLevel;
    }

    private void UpdateGaugeLevel(GaugeType p_gaugeType, float p_value)
    {
        switch (p_gaugeType)
        {
            case GaugeType.Electricity:
                ElectricGaugeFill.localScale = new Vector3(p_value, 1f, 1f);
                // Effects are only switched on here, never off.
                if (p_value >= 1f) EnableFX(ElectricGaugeFXs, true);
                break;
            case GaugeType.Water:
                // Water above 0.9 shows as full and counts as 1, so 0.93 fills the bar and starts
                // the effects.
                if (p_value > 0.9f)
                {
                    WaterGaugeFill.localScale = new Vector3(1f, 1f, 1f);
                    p_value = 1f;
                }
                else
                {
                    WaterGaugeFill.localScale = new Vector3(p_value, 1f, 1f);
                }
                if (p_value >= 1f) EnableFX(WaterGaugeFXs, true);
                break;
            case GaugeType.Air:
                AirGaugeFill.localScale = new Vector3(p_value, 1f, 1f);
                if (p_value >= 1f) EnableFX(AirGaugeFXs, true);
                break;
            default:
                break;
        }
    }

    private void EnableFX(GameObject[] p_FXObjects, bool p_enable)
    {
        foreach (GameObject obj in p_FXObjects)
        {
            obj.SetActive(p_enable);
        }
    }

}
