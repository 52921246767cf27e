/*
 * Re-applies the localized texts of the startup overlay, so it can run again after every language
 * change. Each beta-expiry widget is null-checked on its own, so the method works whether or not
 * that panel has been built. Presenters are reached with ?. and skipped when absent.
 */
using Assets.Scripts.Conf;
using Assets.Scripts.Scenes.SelleRix.Ui;

namespace Assets.Scripts.Scenes.SelleRix
{
    public partial class StartupFlowController
    {
        /// <summary>Texts of the startup overlay in the current language: beta-expiry panel and every presenter.</summary>
        private void RefreshLocalizedLabels()
        {
            if (betaExpiryTitleLabel != null)
                betaExpiryTitleLabel.text = HexLocalization.Get("beta_expiry.title");
            if (betaExpiryBodyLabel != null)
            {
                betaExpiryBodyLabel.text = HexLocalization.Get("beta_expiry.body");
                // The scrollable body is re-measured only while the panel is active in the
                // hierarchy; a hidden panel just gets its new text.
                if (betaExpiryPanel != null && betaExpiryPanel.activeInHierarchy)
                    SelleRixOverlayWidgets.RefreshScrollableBody(betaExpiryBodyLabel, true);
            }
            if (betaExpiryPanel != null)
                SelleRixOverlayWidgets.RefreshOverlayButtonLabels(betaExpiryPanel.transform.Find("Buttons"), dialogMetrics);

            languageSelectionPresenter?.RefreshLocalizedLabels();
            deviceAgreementPresenter?.RefreshLocalizedLabels();
            onlineRequiredPresenter?.RefreshLocalizedLabels();
            anonymousNamePresenter?.RefreshLocalizedLabels();
            tutorialPresenter?.RefreshLocalizedLabels();
        }
    }
}
