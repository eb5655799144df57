/*
 * Shows an opened book: a background mesh chosen by variation index, localized text, and a preview
 * of the book's first child configuration scaled to fit a unit size and centred. While a book is
 * open the preview is rebuilt every frame, and a change of tutorial instructions reopens the same
 * book. OnAwake must run before OpenBook or CloseBook, since both use the HUD manager it fetches.
 */
using DravaVia;
using UnityEngine;

namespace Uurnog
{
	/// <summary>
	/// Book manager.
	/// Currently handles all book preview setup.
	/// </summary>
	public class BookManager : OctopusManagerBase
	{
		public GameObject bookRoot;
		public MeshFilter bookBackgroundFilter;
		public MeshFilter previewFilter;
		public MeshFilter previewDetailFilter;

		public Mesh[] openBookMeshes;

		Vector3 previewFilterScale;
		Vector3 previewDetailFilterScale;

		RectTransform previewRectTransform;
		RectTransform previewDetailRectTransform;

		Book.Variation openBookVariation;
		string bookText;
		Book book;
		int bookIndex = -1;

		Configuration previewConfiguration;

		LocalizedText localizedText;

		TutorialManagerBase tutorialManager;
		HUDManager hudManager;

		public override void OnAwake()
		{
			tutorialManager = Octopus.GetManager<TutorialManagerBase>();
			tutorialManager.onTutorialInstructionsChanged += OnTutorialInstructionsChanged;
			hudManager = Octopus.GetManager<HUDManager>();

			previewFilterScale = previewFilter.transform.localScale;
			previewDetailFilterScale = previewDetailFilter.transform.localScale;
			previewRectTransform = previewFilter.GetComponent<RectTransform>();
			previewDetailRectTransform = previewDetailFilter.GetComponent<RectTransform>();
			localizedText = GetComponent<LocalizedText>();
		}

		/// <summary>
		/// The index selects both the book variation and the background mesh, so openBookMeshes
		/// needs an entry for every variation index. With no child configuration the preview is
		/// cleared.
		/// </summary>
		public void OpenBook(int bookIndex, Book book, string bookText)
		{
			CloseBook();
			this.bookIndex = bookIndex;
			this.book = book;
			this.bookText = bookText;
			openBookVariation = book.variations[bookIndex];
			var vars = book.GetConfiguration(false);
			previewConfiguration = vars.children.Count >= 1 ? vars.children[0] : null;

			bookBackgroundFilter.sharedMesh = openBookMeshes[bookIndex];

			UpdatePreview();

			if (openBookVariation.unlocksBackpack)
			{
				hudManager.backpackDisplay.SetBackpackHilight(true);
			}

			// Set up book text.
			localizedText.text = bookText;
			localizedText.Refresh();

			bookRoot.SetActive(true);
		}

		public void CloseBook()
		{
			bookIndex = -1;
			book = null;
			openBookVariation = null;
			bookRoot.SetActive(false);
			hudManager.backpackDisplay.SetBackpackHilight(false);
		}

		/// <summary>
		/// Returns the factor that makes the mesh's larger x or y extent equal targetSize: bounds
		/// of 2 by 0.5 with a target of 1 give 0.5. A mesh that is flat in x or y returns 1.
		/// </summary>
		public static float GetPreviewScale(Mesh mesh, float targetSize)
		{
			Bounds bounds = mesh.bounds;

			if (bounds.size.x == 0 || bounds.size.y == 0)
				return 1;

			float maxDimension = 0;

			maxDimension = Mathf.Max(maxDimension, bounds.size.x);
			maxDimension = Mathf.Max(maxDimension, bounds.size.y);

			return targetSize / maxDimension;
		}

		void Update()
		{
			if (bookIndex != -1)
			{
				// On preview, live update the preview game object (need since opening the book may happen before variation data is set up).
				UpdatePreview();
			}
		}

		void UpdatePreview()
		{
			if (previewConfiguration == null)
			{
				previewFilter.sharedMesh = null;
				previewDetailFilter.sharedMesh = null;
			}
			else
			{
				ConfigurationCopBase configurationCop = previewConfiguration.spawnableInfo.configurationCop;
				bool mirror;
				Mesh previewMesh = configurationCop.GetPreviewMesh(previewConfiguration, out mirror);
				Vector3 filterScale = previewFilterScale;
				// Mirroring multiplies the x scale by the configuration's direction. The scale
				// saved in OnAwake is the base, so repeated frame updates do not compound it.
				previewFilter.transform.localScale = new Vector3(filterScale.x * (mirror ? previewConfiguration.direction : 1), filterScale.y, filterScale.z);
				previewFilter.sharedMesh = previewMesh;
				Vector3 detailScale;
				bool detailMirror;
				Configuration detailConfiguration;
				previewDetailFilter.sharedMesh = configurationCop.GetDetailMesh(previewConfiguration, out detailScale, out detailMirror, out detailConfiguration);
				if (previewDetailFilter.sharedMesh != null)
				{
					int mirrorScale = detailMirror ? detailConfiguration.direction : 1;
					previewDetailFilter.transform.localScale = Vector3.Scale(previewDetailFilterScale, new Vector3(detailScale.x * mirrorScale, detailScale.y, detailScale.z));
				}

				float scale = GetPreviewScale(previewMesh, 1);

				// The detail mesh gets the same fit factor as the main mesh so the two stay
				// aligned.
				previewFilter.transform.localScale *= scale;
				previewDetailFilter.transform.localScale *= scale;

				Bounds bounds = previewMesh.bounds;
				// The filter's transform is this RectTransform, so the scale just set is used
				// here. A bounds centre of (0.2, 0.1) at scale 0.5 gives (-0.1, -0.05), which puts
				// the mesh centre on the anchor.
				Vector2 localCenter = -Vector3.Scale(bounds.center, previewRectTransform.localScale);

				previewRectTransform.anchoredPosition = localCenter;
				previewDetailRectTransform.anchoredPosition = localCenter;
			}
		}

		private void OnDestroy()
		{
			tutorialManager.onTutorialInstructionsChanged -= OnTutorialInstructionsChanged;
		}

		void OnTutorialInstructionsChanged()
		{
			if (book != null)
				OpenBook(bookIndex, book, bookText);
		}
	}
}
