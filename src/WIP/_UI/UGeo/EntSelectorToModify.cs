/*
 * Base for modes that act on the selected entities, where selection is the IsSelected flag on each
 * entity. With Ctrl held, a left click toggles the snapped entity, or on empty space swaps BHub's
 * empty-space handler for one creating an Entity2Selector. A right click restores the handler
 * saved at construction. After each Ctrl mouse event BHub.Selection is refreshed from Ents, which
 * rereads the flags each time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Geo;

namespace Flux
{
    /// <summary>
    /// Defines an abstraction for RMB modes that select entities in the drawing.
    /// </summary>
    internal abstract class EntSelectorToModify : DwgWidget
    {
        /// <summary>
        /// BHub's handler at construction, kept so a Ctrl right click can put it back.
        /// </summary>
        private readonly Action<Point2> mHubClickEmptySpace;

        //==================================================================== ctor

        public EntSelectorToModify( Drawing2 dwg, EMode mode, int phases,
                                  int prompt, int input )
            : base( dwg, mode, phases, prompt, input )
        {
            TypingShiftsPhase = false;
            mHubClickEmptySpace = BHub.ClickOnEmptySpace;
        }

        //========================================================= 'virtual' events

        protected override void OnMouse( int phase, bool click )
        {
            // A Ctrl click in phase 0 is marked rejected, leaving it to the selection handling in
            // OnMouse(EMouse).
            if( phase == 0 && click ) RejectClick = UI.CtrlPressed;
        }

        public override void OnMouse( EMouse em )
        {
            base.OnMouse( em );
            if( UI.CtrlPressed )
            {
                switch( em )
                {
                    case EMouse.LDown:
                        Entity2 ent = Snap.Entity;
                        if( ent != null ) ent.IsSelected = !ent.IsSelected;
                        else BHub.ClickOnEmptySpace = (pt) => new Entity2Selector( Dwg );
                        break;                        

                    case EMouse.RDown:
                        BHub.ClickOnEmptySpace = mHubClickEmptySpace;
                        break;
                }

                BHub.Selection = Ents;
            }
        }

        protected internal override void PanelKeyPressed( System.Windows.Input.Key key )
        {
            if( key == System.Windows.Input.Key.Escape )
            {
                // The flags are cleared and the hub emptied before the base sees the key.
                Ents.ForEach( a => a.IsSelected = false ); BHub.ClearSelection();
            }
            base.PanelKeyPressed( key );
        }

        //======================================================= instance 'getters'

        protected List<Entity2> Ents { get { return Dwg.Entities.Where( a => a.IsSelected ).ToList(); } }
    }
}
