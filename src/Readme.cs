/*
 * Holds an icon, a title and an array of sections (heading, text, link text and url) as a
 * serializable asset, plus a loadedLayout flag.
 */
using System;
using UnityEngine;

public class Readme : ScriptableObject
{
    public Texture2D icon;
    public string title;
    public Section[] sections;
    public bool loadedLayout;

    [Serializable]
    public class Section
    {
        public string heading;
        public string text;
        public string linkText;
        public string url;
    }
}
