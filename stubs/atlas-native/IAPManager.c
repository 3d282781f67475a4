/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/IAPManager.cs.
 * The store answers every purchase unpaid. */
#include "stub.h"
#include <stdio.h>

/* The transaction result the program reads as PurchaseResult.Unavailable. */
#define TRANSACTION_UNAVAILABLE 1

typedef void (*TransactionCompletedFunction)(const char *storeItemsJson, int32_t transactionResult,
                                             const char *transactionMessage, const char *transactionJson,
                                             const char *userJson);

static TransactionCompletedFunction transactionCompleted;

/* The item id inside a JSON string: quotes and backslashes would end it, so they are left out. */
static const char *json_safe(const char *id)
{
    static __thread char safe[401];
    size_t n = 0;
    for (; id && *id && n < sizeof safe - 1; id++)
        if (*id != '"' && *id != '\\')
            safe[n++] = *id;
    safe[n] = 0;
    return safe;
}

STUB_EXPORT int32_t ATLAS_RegisterTransactionCompletedCallback(void *cb)
{
    transactionCompleted = (TransactionCompletedFunction)cb;
    return 0;
}

STUB_EXPORT int32_t ATLAS_RegisterStoreRefreshedCallback(void *cb) { return 0; }

STUB_EXPORT int32_t ATLAS_IAPBuy(const char *id, const char *userJson)
{
    char transaction[512];
    snprintf(transaction, sizeof transaction, "{\"item\":{\"id\":\"%.400s\"}}", json_safe(id));
    if (transactionCompleted)
        transactionCompleted("{}", TRANSACTION_UNAVAILABLE, "unpaid", transaction, userJson ? userJson : "{}");
    return 0;
}
