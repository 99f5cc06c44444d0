/*
 * Builds one color entry from a row of text columns: an id, a name, four 0–255 channels,
 * brightness, contrast and a use-area string. The constructor converts the channels to 0–1 and
 * derives calcedColor at once, so every instance holds both the raw and the adjusted color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ColorInfo
{
    public enum Kind
    {
        None = 0,
        Hair,
        Eye,
    }

    public int id;
    public string name;
    public Color color;
    public Color calcedColor;
    public float brightness;
    public float contrast;
    public Kind kind;

    public ColorInfo(IList<string> cols) {
        this.id = int.Parse(cols[0]);
        this.name = cols[1];
        int r = int.Parse(cols[2]);
        int g = int.Parse(cols[3]);
        int b = int.Parse(cols[4]);
        int a = int.Parse(cols[5]);
        this.color = new Color(r / 255f, g / 255f, b / 255f, a / 255f);
        this.brightness = float.Parse(cols[6]);
        this.contrast = float.Parse(cols[7]);
        var useArea = cols[8];
        // A use area containing "Hair" wins even if it also contains "Eye"; a use area matching
        // neither becomes None.
        this.kind = ((useArea.Contains("Hair")) ? Kind.Hair : ((useArea.Contains("Eye")) ? Kind.Eye : Kind.None));
        this.CalcColor();
    }

    void CalcColor() {
        // Hair scales by 85/255, while Eye and None scale by 133/255. For example, hair with r=1,
        // brightness 1 and contrast 2 gives 0.5+(0.333−0.5)·2 ≈ 0.167.
        float rate = (this.kind == Kind.Hair) ? (85f / 255f) : (133f / 255f);
        this.calcedColor.r = Mathf.Clamp(0.5f + ((this.color.r * rate * this.brightness) - 0.5f) * this.contrast, 0f, 1f);
        this.calcedColor.g = Mathf.Clamp(0.5f + ((this.color.g * rate * this.brightness) - 0.5f) * this.contrast, 0f, 1f);
        this.calcedColor.b = Mathf.Clamp(0.5f + ((this.color.b * rate * this.brightness) - 0.5f) * this.contrast, 0f, 1f);
        this.calcedColor.a = this.color.a;
    }

    public bool CanUserSelect()
    {
        return true;
    }
}
