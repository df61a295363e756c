// Stand-in for the AvalonDock 1.x library (outside code that no package registry here serves),
// written from the program's callers. The DockingManager holds one ResizingPanel of panes and
// contents, and saves/restores which content sits in which pane, in which order, with which tab
// selected. There is no floating or docking by drag, so the panes themselves stay as the markup
// made them; a restore moves contents between them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;

namespace AvalonDock
{
    public class DockingManager : ContentControl
    {
        public delegate void DeserializationCallbackHandler(object sender, DeserializationCallbackEventArgs e);

        /// <summary>
        /// Raised by RestoreLayout for a content name of the layout file that no content here has;
        /// the handler may supply e.Content to take its place.
        /// </summary>
        public event DeserializationCallbackHandler DeserializationCallback;

        /// <summary>
        /// Writes the layout as XML: the ResizingPanels and panes in tree order,
        /// each pane with its SelectedIndex and its contents (Name, Title) in tab order.
        /// </summary>
        public void SaveLayout(string file)
        {
            new XDocument(new XElement("DockingManager", Describe(Content as UIElement))).Save(file);
        }

        /// <summary>
        /// Reads a file written by SaveLayout. The n-th pane of the file is the n-th pane here. Each
        /// pane gets the listed contents in the listed order: a named content is taken from wherever
        /// it is (or asked for through DeserializationCallback when none has that name), an unnamed
        /// one is the pane's own unnamed content of that Title. Contents the file does not place stay
        /// in their pane, after the placed ones.
        /// </summary>
        public void RestoreLayout(string file)
        {
            XDocument document = XDocument.Load(file);
            List<XElement> saved = document.Root.Descendants()
                .Where(x => x.Name == "DocumentPane" || x.Name == "DockablePane")
                .ToList();
            List<Pane> panes = new List<Pane>();
            CollectPanes(Content as UIElement, panes);

            HashSet<object> placed = new HashSet<object>();
            List<List<object>> layout = new List<List<object>>();
            for (int i = 0; i < panes.Count; i++)
            {
                List<object> contents = new List<object>();
                if (i < saved.Count)
                {
                    foreach (XElement entry in saved[i].Elements())
                    {
                        object content = Find(panes, i, (string)entry.Attribute("Name") ?? "", (string)entry.Attribute("Title") ?? "", placed);
                        if (content != null && placed.Add(content))
                        {
                            contents.Add(content);
                        }
                    }
                }
                layout.Add(contents);
            }
            for (int i = 0; i < panes.Count; i++)
            {
                layout[i].AddRange(panes[i].Items.Cast<object>().Where(c => !placed.Contains(c)));
            }

            // Only panes whose contents change are refilled (a content leaving a pane changes that
            // pane too), so an unchanged layout leaves every content where it is.
            bool[] changed = new bool[panes.Count];
            for (int i = 0; i < panes.Count; i++)
            {
                changed[i] = !panes[i].Items.Cast<object>().SequenceEqual(layout[i]);
                if (changed[i])
                {
                    panes[i].Items.Clear();
                }
            }
            for (int i = 0; i < panes.Count; i++)
            {
                if (changed[i])
                {
                    foreach (object content in layout[i])
                    {
                        panes[i].Items.Add(content);
                    }
                }
                int selected = i < saved.Count ? ((int?)saved[i].Attribute("SelectedIndex") ?? -1) : -1;
                if (selected >= 0 && selected < panes[i].Items.Count)
                {
                    panes[i].SelectedIndex = selected;
                }
            }
        }

        private object Find(List<Pane> panes, int paneIndex, string name, string title, HashSet<object> placed)
        {
            if (name == "")
            {
                return panes[paneIndex].Items.OfType<FrameworkElement>()
                    .FirstOrDefault(c => c.Name == "" && TitleOf(c) == title && !placed.Contains(c));
            }

            FrameworkElement found = panes.SelectMany(p => p.Items.OfType<FrameworkElement>()).FirstOrDefault(c => c.Name == name);
            if (found != null)
            {
                return found;
            }

            DeserializationCallbackEventArgs e = new DeserializationCallbackEventArgs();
            if (DeserializationCallback != null)
            {
                DeserializationCallback(this, e);
            }
            return e.Content;
        }

        private static XElement Describe(UIElement element)
        {
            ResizingPanel panel = element as ResizingPanel;
            if (panel != null)
            {
                return new XElement("ResizingPanel",
                    panel.Children.Cast<UIElement>().Select(Describe));
            }

            Pane pane = element as Pane;
            if (pane != null)
            {
                return new XElement(pane is DocumentPane ? "DocumentPane" : "DockablePane",
                    new XAttribute("SelectedIndex", pane.SelectedIndex),
                    pane.Items.OfType<FrameworkElement>().Select(c => new XElement(c is DocumentContent ? "DocumentContent" : "DockableContent",
                        new XAttribute("Name", c.Name),
                        new XAttribute("Title", TitleOf(c)))));
            }

            return null;
        }

        private static void CollectPanes(UIElement element, List<Pane> panes)
        {
            if (element is Pane)
            {
                panes.Add((Pane)element);
            }
            else if (element is ResizingPanel)
            {
                foreach (UIElement child in ((ResizingPanel)element).Children)
                {
                    CollectPanes(child, panes);
                }
            }
        }

        private static string TitleOf(FrameworkElement content)
        {
            TitledContent titled = content as TitledContent;
            return titled == null ? "" : titled.Title ?? "";
        }
    }

    public class DeserializationCallbackEventArgs : EventArgs
    {
        /// <summary>
        /// Set by the handler to the content to put where the named one was; null leaves it out.
        /// </summary>
        public ContentControl Content { get; set; }
    }
}
