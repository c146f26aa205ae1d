/*
 * Raises a managed event when the native layer reports whether a user can annotate. It also holds
 * a raw native annotation-controller pointer, stored as given with no null check or lifetime
 * handling.
 */
using System;
using System.Runtime.InteropServices;

namespace ZOOM_SDK_WRAP
{
	public class  AnnotationStatusChangedEvent4Reflection : IMeetingAnnotationSupportEvent
	{
		public event EventHandler eventHandler;

		public virtual void onSupportAnnotationStatus(	uint userID,
												[MarshalAs(UnmanagedType.U1)] bool bAnnotationSupported)
		{
			AnnotationStatusChangedEventArgs e = new AnnotationStatusChangedEventArgs();
            e.userID = userID;
			e.bSupportAnnotation = bAnnotationSupported;

			// Copying the delegate to a local first means an unsubscribe between the null check
			// and the call cannot leave a null handler.
			EventHandler handler = eventHandler;
			if (null != handler)
			{
				handler(this, e);
			}
			return;
		}
	}

	public class IAnnotationController
	{
		unsafe private ZOOMSDK.IAnnotationController * m_pInternalAnnotationController;

		unsafe public ZOOMSDK.IAnnotationController * GetInternalAnnotationController()
		{
			return m_pInternalAnnotationController;
		}

		unsafe public void SetInternalAnnotationController(ZOOMSDK.IAnnotationController * pAnnotationController)
		{
			m_pInternalAnnotationController = pAnnotationController;
		}
	}
}
