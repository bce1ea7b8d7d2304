using System;
using System.Collections;
using System.Collections.Generic;

using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;

using UnityEngine;

using SharpPDF;
using SharpPDF.Bookmarks;
using SharpPDF.Base;
using SharpPDF.Elements;
using SharpPDF.Enumerators;

using System.Collections.Generic;

using Debug = UnityEngine.Debug;
using Diag = System.Diagnostics;

namespace ValedoHome
{
	/// <summary>
	/// Component that is in charge of generating a .PDF file from a set of UI panels.
	/// </summary>
	[AddComponentMenu( "ValedoHome/UI/Frontend/Report/ReportExporter" )]
	[RequireComponent( typeof( Camera ) )]
	public class ReportExporter : MonoBehaviour
	{
		[LocalizationKey]
		public string m_filenameKey = "REPORTEXPORT_FILENAME";

		/// <summary>
		/// Delay between when we make a panel visible and when we render it to an image, to account for single-frame delays on components that need to have their state updated.
		/// </summary>
		public int m_renderDelay = 4;

		/// <summary>
		/// First displayed night in reports.
		/// </summary>
		protected System.DateTime m_exportStartDate = System.DateTime.Now;
		/// <summary>
		/// Colourers read this in their OnEnable, so it must be set before those panels are
		/// enabled.
		/// </summary>
		public DateTime ExportStartDate { get { return m_exportStartDate; } set { m_exportStartDate = value; } }

		/// <summary>
		/// Duration of exported period.
		/// </summary>
		/// See also <see cref="SensorOverviewHistory.Period"/>.
		private int m_exportPeriod = -1;
		public int ExportPeriod { get { return m_exportPeriod; } set { m_exportPeriod = value; } }

		/// <summary>
		/// Useful to send a report when it is finished generating
		/// </summary>
		private bool m_emailWhenFinished = false;
		public bool EmailWhenFinished { get { return m_emailWhenFinished; } 
													set { m_emailWhenFinished = value; } }

		/// <summary>
		/// Active and enabled exporter, if any. Used by objects that wish to query the 'active' exporter.
		/// </summary>
		private static ReportExporter m_activeExporter = null;

		/// <summary>
		/// Gets the active exporter, if any.
		/// </summary>
		/// <returns>The active exporter.</returns>
		public static ReportExporter GetActiveExporter()
		{
			// Only SetAsActiveExporter assigns this, so the last exporter to call it stays active.
			return m_activeExporter;
		}

		/// <summary>
		/// Sets this as the active exporter. Must be called after instantiation if you wish to use <see cref="GetActiveExporter"/>.
		/// </summary>
		public void SetAsActiveExporter() { m_activeExporter = this; }

		/// <summary>
		/// Objects that will become pages in the PDF document.
		/// </summary>
		[SerializeField]
		protected List<ReportPDFPage> m_PDFPages = new List<ReportPDFPage>();

		/// <summary>
		/// Anchor position which will display after exporting the report.
		/// </summary>
		[SerializeField]
		protected Transform m_anchor;
		
		/// <summary>
		/// Used to render the individual panels to an image.
		/// </summary>
		public Camera m_renderCamera = null;
		
		/// <summary>
		/// List of script actions to execute when the report is finished.
		/// </summary>
		public GameObject m_onReportFinished = null;

		/// <summary>
		/// If true, the camera will render directly to the screen, so that you can debug how the report is appearing.
		/// </summary>
		public bool m_showOnScreen = false;
		
		/// <summary>
		/// Used to quickly navigate around report.
		/// </summary>
		public ReportiPhonePDFViewer m_postExportViewer = null;

		private void OnEnable()
		{
			// Each enable starts a fresh export from the first page.
			InitializeReport();
			UpdatePageNumbers();
		}

		private void UpdatePageNumbers()
		{
			for ( int i = 0; i < m_PDFPages.Count; ++i )
			{
				// Page numbers are 1-based; the first of three pages is shown as 1 of 3.
				m_PDFPages[ i ].UpdatePageNumber( i + 1, m_PDFPages.Count );
			}
		}

		/// <summary>
		/// The created PDF document.
		/// </summary>
		private PDFDocument						m_pdfDocument;
	
		/// <summary>
		/// Index of the panel currently being rendered.
		/// </summary>
		private int 								m_renderingPanelIndex;
	
		/// <summary>
		/// Current DateTime, used to generated dynamic PDF titles and filenames.
		/// </summary>
		private DateTime							m_creationTime;

		/// <summary>
		/// This texture will receive the resulting image of rendering our panel
		/// </summary>
		private RenderTexture						m_renderTexture;
	
		/// <summary>
		/// Delay (in frames) between setting a different panel to be active (with only one panel being set to active at any time, starting with the first) and rendering it to its own image.
		/// </summary>
		private int							m_renderDelayForUpdates;

		/// <summary>
		/// Are we currently busy encoding 
		/// </summary>
		private bool m_encoding = false;
		
		/// <summary>
		/// Called to initialize all data in order to generate the report.
		/// </summary>
		protected virtual void InitializeReport()
		{
			if (m_postExportViewer != null)
			{
				//Clear last viewering settings
				m_postExportViewer.SetURLToView(null, -1);
			}
			// With no pages the report finishes at once; OnPostRender also returns early in this
			// case.
			if ( m_PDFPages.Count == 0 )
			{
				ActionListManager.Execute( m_onReportFinished );
				return;
			}
			//Create the render texture.
			m_renderTexture = new RenderTexture( 2048 , 2048 , 0 );
			m_renderTexture.isPowerOfTwo = true;
			m_renderTexture.filterMode = FilterMode.Bilinear;
			m_renderTexture.name = "ReportScreenRenderTarget";
				
			//Use ortho camera, so that there is no visible perspective when reading panel contents. 
			camera.isOrthoGraphic = true;

			//Start rendering into the render texture.
			if ( !m_showOnScreen )
			{
				camera.targetTexture = m_renderTexture;
			}

			m_creationTime = DateTime.Now;
			m_renderingPanelIndex = 0;
			
			//We will enable panels one by one, rendering them to texture once they're enabled.
			for ( int i = 0 ; i < m_PDFPages.Count ; i++ )
			{
				// Only the first page is active; the rest are switched on one at a time after each
				// page is encoded.
				m_PDFPages[ i ].gameObject.SetActive( i == 0 );
			}
		
			m_renderDelayForUpdates = m_renderDelay;

			m_encoding = false;
		}

		/// <summary>
		/// Cleanup.
		/// </summary>
		protected virtual void OnDisable()
		{
			// The texture is detached from the active target and the camera before it is
			// destroyed.
			if (RenderTexture.active == m_renderTexture) RenderTexture.active = null;
			camera.targetTexture = null;
			if (m_renderTexture != null) { GameObject.Destroy(m_renderTexture); m_renderTexture = null; }
			if (m_pageTexture != null) { GameObject.Destroy(m_pageTexture); m_pageTexture = null; }
		}
		
		/// <summary>
		/// Recursively traverses a given transform object and adds bookmarks to the current page. 
		/// </summary>
		private void RecursiveAddBookmarks( Transform transform , PDFPage currentPage , PDFBookmarkNode parentBookmark )
		{
			ReportPageBookmark bookmark = transform.GetComponent<ReportPageBookmark>();
			if ( bookmark != null )
			{
				// Converts the bookmark's rect into the space of the panel being rendered, where
				// the origin sits at the page centre.
				Matrix4x4 bookmarkToWorld = m_PDFPages[ m_renderingPanelIndex ].Panel.worldToLocal * transform.localToWorldMatrix;
				
				Vector2 pivotOffset = bookmark.pivotOffset;
				Vector3 size_min = new Vector3( -pivotOffset.x * bookmark.width , -pivotOffset.y * bookmark.height , 0.0f );
				Vector3 size_max = new Vector3( size_min.x + bookmark.width , size_min.y + bookmark.height , 0.0f );

				size_min = bookmarkToWorld.MultiplyPoint3x4( size_min );
				size_max = bookmarkToWorld.MultiplyPoint3x4( size_max );

				//Y flip because pdf's origin is bottom-left
				int left = Mathf.Clamp( Mathf.RoundToInt( size_min.x + currentPage.width * 0.5f ) , 0 , currentPage.width - 1 );
				// Half the page size is added to move the origin to the page corner, then the
				// result is clamped onto the page. On a 600-unit-wide page, x = -300 maps to 0.
				int top = Mathf.Clamp( Mathf.RoundToInt( size_max.y + currentPage.height * 0.5f ) , 0 , currentPage.height - 1 );
				int right = Mathf.Clamp( Mathf.RoundToInt( size_max.x + currentPage.width * 0.5f ) , 0 , currentPage.width - 1 );
				int bottom = Mathf.Clamp( Mathf.RoundToInt( size_min.y + currentPage.height * 0.5f ) , 0 , currentPage.height - 1 );

				PDFDestinationFitR target = new PDFDestinationFitR( left , top , bottom , right );
				PDFBookmarkNode newParentBookmark = new PDFBookmarkNode( Localization.Localize( bookmark.m_bookmarkName ) , currentPage , true , target );
				if ( parentBookmark != null )
				{
					parentBookmark.AddChildNode( newParentBookmark );
				}
				else
				{
					m_pdfDocument.AddBookmark( newParentBookmark );
				}
					
				// Descendants nest under this bookmark; siblings still use the caller's parent
				// because the parameter is a local copy.
				parentBookmark = newParentBookmark;
			}
			
			int childCount = transform.childCount;
			for ( int childIndex = 0 ; childIndex < childCount ; childIndex++ )
			{
				Transform child = transform.GetChild( childIndex );
				RecursiveAddBookmarks( child , currentPage , parentBookmark );
			}		
		}
		
		/// <summary>
		/// The texture the current page is encoded from
		/// </summary>
		private Texture2D 					m_pageTexture;

		/// <summary>
		/// Coroutine that takes a rendered texture, encodes it to a texture and adds it to a PDF page.
		/// </summary>
		IEnumerator EncodePage()
		{
			double timeStart = SystemTime.time;

			//Start the page
			PDFPage currentPDFPage = m_pdfDocument.AddPage( PredefinedPageSize.A4Page );

			// Yields spread the encoding over several frames instead of blocking one frame.
			yield return null;

			//Create image
			PDFImageReference imageReference = new PDFImageReference( m_pageTexture , SharpPDF.Elements.PDFImageReference.EncodingMode.ZippedRGB , 3 , false );
			while ( !imageReference.Constructed() )
			{
				yield return null;					
			}
			ImageElement imageElement = new ImageElement( imageReference , 0 , 0 , currentPDFPage.width , currentPDFPage.height );

			currentPDFPage.AddElement( imageElement );			

			double timeEnd = SystemTime.time;

			DebugHelpers.Log( "Page {0} took {1} seconds to encode" , m_renderingPanelIndex , timeEnd - timeStart );
			
			yield return null;
			
			// Bookmarks are read while this page's panel is still the active one, before the next
			// panel is switched on.
			RecursiveAddBookmarks( m_PDFPages[ m_renderingPanelIndex ].transform , currentPDFPage , null );
	
			//Prepare the next rendering pass.
			if ( m_renderingPanelIndex + 1 >= m_PDFPages.Count )
			{
				//Create filename from string and send to Android device
				string filename = Localization.Localize( m_filenameKey , m_pdfDocument.info.Author, m_creationTime);
				// The localized name may contain characters such as path separators, for example
				// from a formatted date.
				char[] invalids = System.IO.Path.GetInvalidFileNameChars();
				foreach(char ch in invalids)
				{
					filename = filename.Replace(ch, '_');
				}
				filename += ".pdf";

				// Always false, so the file is written to the shared storage Download folder.
				bool forceLocalTemporaryFile = false;
				string tempPath = System.IO.Path.Combine(Application.persistentDataPath, filename);
				if (!forceLocalTemporaryFile)
				{
					tempPath = System.IO.Path.Combine(System.IO.Path.Combine(AndroidSharePlugin.GetStorageDirectory(), "Download"), filename);
				}

				try 
				{
					// Any existing report with the same name is removed first; failures, such as
					// the file not existing, are ignored.
					File.Delete(tempPath);
				} 
				catch
				{
				}
				
				try
				{
					// A write failure is only logged, and sharing and the viewer still go ahead
					// with this path.
					m_pdfDocument.CreatePDF(tempPath);
					DebugHelpers.Log("Finished writing PDF to file \"{0}\"", tempPath);
				}
				catch (Exception exc)
				{
					DebugHelpers.Log("FAILED writing PDF to file \"{0}\"", tempPath);
					DebugHelpers.LogException(exc);
				}
				
				if ( m_emailWhenFinished )
				{
					System.IO.MemoryStream memoryStream = null;
					try
					{
						string subject = Localization.Localize( "REPORT_EMAIL_SUBJECT" );
						SharingLocator.GetService().ShareFile(tempPath, "application/pdf", subject);
					}
					catch (IOException exc)
					{
						throw new SharpPDF.Exceptions.PDFWritingErrorException("FAILED writing PDF to memory", exc);
					}
					catch (SharpPDF.Exceptions.PDFWritingErrorException exc)
					{
						throw new SharpPDF.Exceptions.PDFWritingErrorException("FAILED writing to PDF", exc);
					}
					finally {
						if (memoryStream != null) memoryStream.Close();
					}
				}

				// Used to quickly browse just generated report
				if (m_postExportViewer != null)
				{
					m_postExportViewer.SetReportAnchor(m_anchor);
					m_postExportViewer.SetURLToView(filename, m_exportPeriod);
				}

				m_pdfDocument = null;
				m_encoding = false;

				// Call all OnPDFFinished actions.
				ActionListManager.Execute( m_onReportFinished );
			}
			else
			{
				++m_renderingPanelIndex;

				// Enable the current rendering panel, disable all others.
				for( int i = 0 ; i < m_PDFPages.Count ; i++ )
				{
					m_PDFPages[ i ].gameObject.SetActive( i == m_renderingPanelIndex );
					// One frame passes between each panel switch.
					yield return null;
				}

				//Delay "next page" rendering by a few frames, to let panel objects process their delegates, become active and what not.
				m_renderDelayForUpdates = m_renderDelay;
				// Clearing this lets OnPostRender start counting down the delay for the next page.
				m_encoding = false;
			}

		}

		protected virtual void OnPostRender()
		{
			if ( m_PDFPages.Count == 0 )
			{
				return;
			}
			
			// Only one page is encoded at a time; further renders are ignored until EncodePage
			// finishes.
			if ( m_encoding == true )
			{
				return;
			}
			
			// Decrements and then tests, so a delay of 4 grabs the page on the fourth post-render.
			// A delay of 0 or less grabs it at once.
			if ( m_renderDelayForUpdates > 0 )
			{
				m_renderDelayForUpdates--;
				if ( m_renderDelayForUpdates > 0 )
				{
					return;
				}
			}
	
			// The document is created on the first grab. Its Author is reused later in the
			// filename.
			if ( m_pdfDocument == null )
			{
				//First, initialize PDF document
				m_pdfDocument = new PDFDocument();
				m_pdfDocument.info.Title = Localization.Localize( "REPORTEXPORT_TITLE" , m_creationTime );
				// Trial users are named with the localized guest name instead of the profile's
				// player name.
				m_pdfDocument.info.Author = ( !SaveGameManager.Instance.ActiveSaveProfileIsTrialUser  ) ? SaveGameManager.Instance.ActiveSaveProfile.m_basicInfo.m_playerName : Localization.Localize( "PROFILE_GUESTNAME" );
				m_pdfDocument.info.CreatorApplication = Localization.Localize( "REPORTEXPORT_CREATOR" );
				m_pdfDocument.info.Subject = Localization.Localize( "REPORTEXPORT_SUBJECT" );
			}

			// The previous page's texture is released before the next one is grabbed.
			if ( m_pageTexture != null )
			{
				GameObject.Destroy( m_pageTexture );
				m_pageTexture = null;
			}
			
			double timeBeforeToTexture = SystemTime.time;
			m_pageTexture = m_renderTexture.ToTexture( camera.rect );
			double timeAfterToTexture = SystemTime.time;
			DebugHelpers.LogWarning("Page {0} took {1} seconds to grab (and replace) texture", m_renderingPanelIndex, timeAfterToTexture - timeBeforeToTexture);
			// Set before the coroutine starts, so post-renders in the following frames skip until
			// encoding is done.
			m_encoding = true;

			StartCoroutine( EncodePage() );
		}
	} // class ReportExporter
} //namespace ValedoHome
