/* Stand-in for the online libraries (libNativeAtlas): the native side of 009_atlas/src/atlas/IAPManager.cs.
 * The store's catalogue is the billing data file the program names (SetIAPFakeDataPath): each time the CRM
 * configuration is pushed (CRM.c) the store refreshes, calls the store-refreshed callback back and hands the
 * file's text as its data. The store answers every purchase unpaid. */
#include "stub.h"
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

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

typedef void (*StoreRefreshedFunction)(int32_t status);

static StoreRefreshedFunction storeRefreshed;
static char *fakeDataPath;

STUB_EXPORT int32_t ATLAS_RegisterStoreRefreshedCallback(void *cb)
{
    storeRefreshed = (StoreRefreshedFunction)cb;
    return 0;
}

STUB_EXPORT int32_t ATLAS_SetIAPFakeDataPath(const char *sb)
{
    free(fakeDataPath);
    fakeDataPath = sb ? strdup(sb) : NULL;
    return 0;
}

/* The billing data file's text (malloc'd), or NULL when there is none. */
static char *read_store_data(size_t *length)
{
    FILE *file = fakeDataPath ? fopen(fakeDataPath, "rb") : NULL;
    if (!file)
        return NULL;
    fseek(file, 0, SEEK_END);
    long size = ftell(file);
    fseek(file, 0, SEEK_SET);
    char *text = size >= 0 ? malloc((size_t)size + 1) : NULL;
    size_t read = text ? fread(text, 1, (size_t)size, file) : 0;
    fclose(file);
    if (text) {
        text[read] = 0;
        *length = read;
    }
    return text;
}

/* The store refreshes its catalogue (called when the CRM configuration is pushed). */
void atlas_iap_refresh(void)
{
    size_t length;
    char *text = read_store_data(&length);
    if (text && storeRefreshed)
        storeRefreshed(1);
    free(text);
}

STUB_EXPORT int32_t ATLAS_ComputeAndGetIAPDataSize(void)
{
    size_t length;
    char *text = read_store_data(&length);
    free(text);
    return text ? (int32_t)length + 1 : 0;
}

STUB_EXPORT int32_t ATLAS_GetIAPData(char *data, uint32_t size)
{
    size_t length;
    char *text = read_store_data(&length);
    if (!text || !data || size == 0) {
        free(text);
        return -1;
    }
    size_t n = length < size - 1 ? length : size - 1;
    memcpy(data, text, n);
    data[n] = 0;
    free(text);
    return 0;
}

STUB_EXPORT int32_t ATLAS_IAPBuy(const char *id, const char *userJson)
{
    char transaction[512];
    snprintf(transaction, sizeof transaction, "{\"item\":{\"id\":\"%.400s\"}}", json_safe(id));
    if (transactionCompleted)
        transactionCompleted("{}", TRANSACTION_UNAVAILABLE, "unpaid", transaction, userJson ? userJson : "{}");
    return 0;
}

/* No spending limitation is set on the phone's store. */
STUB_EXPORT bool ATLAS_CheckIfLimitationsActive(void) { return false; }
