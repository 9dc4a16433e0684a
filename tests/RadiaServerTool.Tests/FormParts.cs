/*
 * Lets tests reach a form's private control fields and handlers by reflection. It also walks
 * control trees and tree nodes, and answers the modal dialogs a call opens, so GUI code can run
 * without anyone clicking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace RadiaServerTool.Tests
{
    /// <summary>
    /// Reaches the controls a user works with on a form, and answers the modal dialogs it opens.
    /// </summary>
    public static class FormParts
    {
        public static T Get<T>(object form, string name)
        {
            // A name with no matching non-public instance field makes GetField return null and the
            // call throw NullReferenceException; a wrong T throws InvalidCastException.
            return (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        public static void Call(object form, string handler, params object[] args)
        {
            // A missing handler throws NullReferenceException; exceptions raised inside the
            // handler arrive wrapped in TargetInvocationException.
            form.GetType().GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, args);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                // Depth-first: each control is yielded before all of its descendants.
                yield return child;
                foreach (Control grandChild in All(child))
                    yield return grandChild;
            }
        }

        /// <summary>
        /// Runs act; each modal form that opens meanwhile is handed once to answer, which closes
        /// it. Returns the captions of those forms.
        /// </summary>
        public static List<string> Answer(Action act, Action<Form> answer)
        {
            List<Form> answered = new List<Form>();
            // A Windows Forms timer ticks on the UI thread, so ticks only arrive while act pumps
            // messages, as a modal dialog's loop does. Leaving the using block disposes the timer
            // and stops it.
            using (Timer timer = new Timer { Interval = 50 })
            {
                timer.Tick += (sender, e) =>
                {
                    // ToList takes a snapshot first, because answer usually closes forms and so
                    // changes OpenForms during the loop.
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        if (!form.Modal || answered.Contains(form))
                            continue;
                        answered.Add(form);
                        answer(form);
                    }
                };
                timer.Start();
                act();
            }
            // Captions are read after the forms have closed, in the order the forms were answered.
            return answered.Select(form => form.Text).ToList();
        }

        public static List<string> Dismiss(Action act)
        {
            return Answer(act, form => form.Close());
        }

        public static TreeNode Node(TreeView tree, params string[] path)
        {
            TreeNodeCollection nodes = tree.Nodes;
            TreeNode node = null;
            foreach (string text in path)
            {
                // Each step matches exact text among the current level's children. First throws
                // InvalidOperationException when nothing matches, and an empty path returns null.
                node = nodes.Cast<TreeNode>().First(n => n.Text == text);
                nodes = node.Nodes;
            }
            return node;
        }

        public static string[] Texts(TreeNode node)
        {
            return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
        }
    }
}
