/*
 * Turns a health bar to face the same way as the player camera. Each frame it fills the bar with
 * the unit's health divided by 100, so 45 health gives 0.45. It tints the bar with the first
 * colour range that contains that fraction, or white if no range contains it.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_HealthBar : MonoBehaviour
{
    [SerializeField] private Unit unit;
    [SerializeField] private Image progressBar;
    [SerializeField] private ColorRange[] colorRanges;
    private float value;

    void Update()
    {
        transform.LookAt(transform.position + PlayerCamera.instance.playerCamera.transform.rotation * Vector3.forward, PlayerCamera.instance.playerCamera.transform.rotation * Vector3.up);
        
        value = unit.health.Value/100f;
        progressBar.fillAmount = value;
        progressBar.color = GetColor();
    }

    private Color GetColor()
    {
        foreach (ColorRange range in colorRanges)
        {
            if(value >= range.min && value <= range.max)
            {
                return range.color;
            }
        }
        return Color.white;
    }
}
