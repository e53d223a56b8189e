/*
 * Base WPF control for editing an item. It works on a copy of the item and reports edits to a
 * listener only after they pause for the timer interval. The OK and Cancel buttons report to the
 * listener through EndEdit.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using MovieStudio.Interop.ItemData;

namespace MovieStudio.Controls {

    /*
     *  ItemEditControl - Controlklassenbasis
     */

    public class ItemEditControl :UserControl {
        protected ItemData        m_ItemData;
        protected ItemEditControlListener m_Listener;

        private DispatcherTimer m_Timer;
        private int             m_nUpdateIntervall;

        public ItemEditControl() {
            m_nUpdateIntervall = 500;
            m_Listener = null;
            m_ItemData = null;
            m_Timer    = new DispatcherTimer();
            // The default constructor uses a 500 ms quiet period, while the item constructor uses
            // 300 ms.
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        public ItemEditControl(ItemData item, ItemEditControlListener listener) {
            m_nUpdateIntervall = 300;
            m_Listener = listener;

            // Edits go to a clone, so the passed item stays as it was.
            m_ItemData = item.Clone( false );

            m_Timer = new DispatcherTimer();
            m_Timer.Interval = new TimeSpan(0, 0, 0, 0, m_nUpdateIntervall);
            m_Timer.Tick += new EventHandler(dispatcherTimer_Tick);
        }

        public Int64 getItemId() {
            return m_ItemData.UniqueId;
        }

        public virtual ItemData getModifiedItemData() {
            // The caller gets a fresh clone rather than the internal copy.
            return m_ItemData.Clone( false );
        }

        public virtual void Init() {}

        // event
        private void dispatcherTimer_Tick(Object sender, EventArgs e) {
            // Stopping the timer here makes each pause after edits notify once.
            m_Timer.Stop();
            m_Listener.ItemChanged();
        }

        protected virtual void HandleItemChanged() {
            if ( m_Timer != null ) {
                // Stop then Start restarts the countdown. With 300 ms, edits at 0 and 200 ms
                // notify at 500 ms.
                m_Timer.Stop();
                m_Timer.Start();
            }
        }

        // event
        protected virtual void Button_OK_Click(object sender, RoutedEventArgs e) {
            m_Listener.EndEdit( true );
        }

        // event
        protected void Button_Cancel_Click(object sender, RoutedEventArgs e) {
            m_Listener.EndEdit( false );
        }
    }
}
