/*
 * Parses one row of text columns into a face or hair entry with an id, name, sex, data name and
 * category; only Normal-category entries count as user-selectable.
 */
using System.Collections.Generic;
using UnityEngine;

public class FaceAndHairInfo
{
    public enum Kind
    {
        Face = 0,
        Hair,
    }

    public enum Category
    {
        Normal = 0,
        Special,
    }
    public int id;
    public Kind kind;
    public string name;
    public int sex;
    public string dataName;
    public Category category;

    public FaceAndHairInfo(IList<string> cols) {
        this.id = int.Parse(cols[0]);
        string hfStr = cols[1];
        switch (hfStr) {
            case "Face":
                this.kind = Kind.Face;
                break;
            case "Hair":
                this.kind = Kind.Hair;
                break;
            // An unknown kind string only logs an error, leaving kind at its default, Face.
            default:
                Debug.LogError("Face_Hair.txt parse error!");
                break;
        }
        this.name = cols[2];
        this.sex = int.Parse(cols[3]);
        this.dataName = cols[4];
        // Any number other than 0 here makes CanUserSelect return false.
        this.category = (Category)int.Parse(cols[6]);
    }

    public bool CanUserSelect()
    {
        return (category == Category.Normal);
    }
}
