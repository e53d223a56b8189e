/*
 * Hosts a native VideoPreview window inside WPF. The constructor only stores the skin and effect
 * Uris. When WPF calls BuildWindowCore, the preview is created under the parent handle with those
 * Uris, and its native handle is returned as the hosted child window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Common;
using MovieStudio.Interop.VideoPreview;
using Peru;

namespace MovieStudio.Controls
{
    public class VideoPreviewHwndhost : HwndHost
    {
        public VideoPreviewHwndhost(Peru.Uri SkinPathUri, Peru.Uri EffectBaseUri)
        {
            m_EffectBaseUri = EffectBaseUri;
            m_SkinPathUri = SkinPathUri;
        }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            m_VideoPreview = new VideoPreview(hwndParent.Handle, m_SkinPathUri, m_EffectBaseUri);
            return new HandleRef(this, m_VideoPreview.NativeHandle);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            m_VideoPreview.Dispose();
        }

        public void DisposeInstance()
        {
            m_VideoPreview.Dispose();
        }

        /// <summary>
        /// Null until WPF has called BuildWindowCore, because the preview is created there and not
        /// in the constructor.
        /// </summary>
        public VideoPreview Preview
        {
            get { return m_VideoPreview; }
        }

        private VideoPreview m_VideoPreview;
        private Peru.Uri m_EffectBaseUri;
        private Peru.Uri m_SkinPathUri;
    }
}
