/*
 * Keeps undo and redo as a list of whole-diagram XML snapshots made by the given converter, and
 * rebuilds a diagram from a snapshot on each undo or redo. c_ind points at the snapshot matching
 * the current diagram, and m_ind at the newest snapshot redo may reach. SaveDiagramState must be
 * called after each change, and once after loading, because undo needs an earlier snapshot to
 * return to.
 */
using PelleRa.GraphicEditor.Classes.Algorithms;
using PelleRa.GraphicEditor.Classes.Diagram;
using System.Collections.Generic;

namespace PelleRa.GraphicEditor.Classes
{
    public class OperationHistory
    {
        protected const int HIST_COUNT = 100;
        private Converter _converter;
        private Loader _activeLoader;

        public OperationHistory(Converter converter, Loader loader)
        {
            _converter = converter;
            _activeLoader = loader;
        }

        /// <summary>
        /// Both indexes start at -1 for an empty history. After saving A, B and C they are 2 and 2;
        /// an undo makes c_ind 1, and a redo brings it back to 2.
        /// </summary>
        protected int c_ind = -1;               // current index
        protected int m_ind = -1;               // modified index
        protected List<string> _hist = new List<string>(HIST_COUNT);

        /// <summary>
        /// Performs an paricular undo operation of a graphic diagram
        /// </summary>
        /// <param name="diagram"></param>
        /// <returns></returns>
        public GraphicDiagram Undo(GraphicDiagram diagram)
        {
            if (IsUndoPossible() && (c_ind >= 1))
            {
                // Loads the snapshot just before the current one, and any messages from the
                // converter are discarded.
                diagram =_converter.ToDiagram(_hist[c_ind - 1], _activeLoader.LastLoadedNamespaces, _activeLoader.LastLoadedNamespaces, out var messages);

                if(c_ind > 0)
                    c_ind--;
            }
            Diag_Msg();
            return diagram;
        }

        /// <summary>
        /// Performs an particular redo operation on a graphic diagram
        /// </summary>
        /// <param name="diagram"></param>
        /// <returns></returns>
        public GraphicDiagram Redo(GraphicDiagram diagram)
        {
            if (IsRedoPossible())
            {
                if (c_ind < m_ind)
                {
                    diagram = _converter.ToDiagram(_hist[++c_ind], _activeLoader.LastLoadedNamespaces, _activeLoader.PreviousLoadedNamespaces, out var messages);
                }
            }
            Diag_Msg();
            return diagram;
        }

        public bool IsUndoPossible()
        {
            return _hist.Count > 1;
        }

        public bool IsRedoPossible()
        {
            return _hist.Count > 0 && c_ind < m_ind;
        }

        /// <summary>
        /// Uses the same test as IsUndoPossible: true once more than one snapshot exists.
        /// </summary>
        public bool IsModified()
        {
            return _hist.Count > 1;
        }//IsModified

        /// <summary>
        /// Saves the current state of a graphic diagram
        /// </summary>
        /// <param name="diagram"></param>
        public void SaveDiagramState(GraphicDiagram diagram)
        {
            string xmlString = _converter.ToXml(diagram);

            if (c_ind < 0)
            {
                c_ind = -1;
                m_ind = -1;
            }

            // Once m_ind reaches HIST_COUNT, which means 101 snapshots, saving at the newest one
            // drops the oldest and shifts both indexes down.
            if ((m_ind >= HIST_COUNT) && (c_ind == m_ind))
            {
                _hist.RemoveAt(0);
                c_ind--;
                m_ind--;
            }

            // After an undo, the new snapshot goes right after the current one and m_ind is set
            // there, so the undone states can no longer be redone.
            _hist.Insert(++c_ind, xmlString);

            m_ind = c_ind;

            Diag_Msg();
        }

        /// <summary>
        /// Clears the operation history
        /// </summary>
        public void ClearHistory()
        {
            DebugLogger.Log("Operation history cleared");
            _hist.Clear();
            c_ind = -1;
            m_ind = -1;
        } // ClearHistory

        private void Diag_Msg()
        {
        } // Diag_Msg

    } // OperationHistory
} // PelleRa
