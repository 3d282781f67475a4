/* Stand-in for the online libraries (libNativeAtlas): the native side of what the game's start calls
 * as it brings them up (008_EngineOnline EngineOnlineDll.Init): the loggers, the paths and the callbacks
 * the libraries would raise. No library is here to raise these callbacks, so they are taken and never
 * called; the bridge's initialization and the user profile's callback are in Bridge.c. */
#include "stub.h"

/* ---- Bridge ---- */
STUB_EXPORT int32_t ATLAS_EnableFileLogger(void) { return 0; }
STUB_EXPORT void ATLAS_EnableCustomLogger(void *cb) { }
STUB_EXPORT void ATLAS_SetApplicationSavePath(const char *sb) { }

/* ---- CRM, UserProfile, GLSocialManager, IGP (the IAP store's data path is in IAPManager.c) ---- */
STUB_EXPORT int32_t ATLAS_RegisterConfigRefreshedCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterTriggerPointcutCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterAutoLoginCompletedCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterIGPFreeGamesStatusChanged(void *cb) { return 0; }

/* ---- GLAds and PopUpsLib automation ---- */
STUB_EXPORT int32_t ATLAS_RegisterGLAdsOnQueryServerAutomationCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterGLAdsOnServerResponseAutomationCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterGLAdsOnJavaScriptEvaluateAutomationCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterGLAdsOnAdPositionChangedAutomationCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterOnPopUpDisplayedAutomationCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterOnPopUpClosedAutomationCallback(void *cb) { return 0; }
STUB_EXPORT int32_t ATLAS_RegisterOnPopUpJavaScriptEvalAutomationCallback(void *cb) { return 0; }
