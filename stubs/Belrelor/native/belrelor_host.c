/*
 * Stand-in for the host ERP's native DLLs (Record, index, db, Defusr, get, Acstuf, Modscrn, name,
 * _sedinv, _sedsi, _sedso, tile0). Built by gcc into one shared library. Each entry point forwards
 * to the C# handler that belrelor_set_host registered at start (Belrelor.NativeHost), so native
 * and managed callers share one in-memory record store. An entry point with no handler answers 0.
 */
#include <stdint.h>

typedef struct
{
    uint64_t (*ixexac)(uint16_t dbcur, void *handle, uint8_t *key);
    uint64_t (*ixbest)(uint16_t dbcur, void *handle, uint8_t *key);
    uint64_t (*ixstep)(uint16_t dbcur, void *handle, uint8_t *key, int16_t step);
    uint8_t *(*sumin)(uint16_t dbcur, uint64_t pos, uint32_t bytes, uint8_t *buffer);
    void *(*ixopen)(uint16_t dbcur, uint16_t filnum, uint16_t ixnum);
    uint16_t (*get_thread_dbcur)(void);
    uint8_t (*GetPriv)(const char *userName, const char *password, void *modsPrivs);
    uint8_t *(*get_pref)(intptr_t defaults, int16_t subfield, uint8_t *token, uint8_t *pref);
    int32_t (*web_list_shipto)(void *screenMMD);
    uint8_t *(*incdoc)(uint8_t *docno);
    uint16_t (*DatabaseIsSeedCompany)(void);
    uint16_t (*PutModscreenCounter)(uint16_t dbcur, uint8_t *screenname, uint8_t *promptlabel, uint16_t subfield, uint8_t *valueID, uint8_t *value);
    uint8_t *(*GetModscreenCounter)(uint16_t dbcur, uint8_t *screenname, uint8_t *promptlabel, uint16_t subfield, uint8_t *valueID, uint8_t *value);
    int8_t *(*make_alphaname)(uint8_t *nameS);
    void (*AddEnduserShipto)(void *screenMMD, uint16_t type, uint64_t *nameDMA, uint64_t arDMA);
    void (*LookupEnduserShipto)(void *screenMMD);
    void (*get_lot_committedf)(uint64_t lotDMA, void *lotMMD, double *committed, double *expected, int8_t *tu,
        int8_t *howpak, int8_t *howpakArray, double *howpakQty, int8_t *expHowpakArray, double *expHowpakQty,
        double *rejected, double *nosale, uint8_t *expLocation);
    double (*FromLotUOMf)(double *units, uint8_t *tum, double *cost, uint64_t lotDMA, void *lotMMD, uint8_t *howpak);
    int32_t (*AddLotsToWebSalesorder)(uint64_t soDMA, void *resultsMMD);
    int32_t (*dealer_create_salesorder2)(void *mmd);
    int32_t (*dealer_get_salesorder)(void *mmd);
    int32_t (*dealer_update_salesorder)(void *mmd);
    int32_t (*dealer_finalize_salesorder)(uint64_t orderDMA, int32_t flag);
    int32_t (*dealer_void_salesorder)(void *mmd);
    int32_t (*dealer_add_line_items)(void *mmd);
    int32_t (*dealer_list_all)(void *mmd);
    int32_t (*dealer_list_endusers)(void *mmd);
    int32_t (*dealer_list_salesorders)(void *mmd);
    void (*outprobe)(const char *message);
} host_calls;

static host_calls host;

void belrelor_set_host(const host_calls *calls)
{
    host = *calls;
}

#define FORWARD(type, name, params, args) \
    type name params { return host.name ? host.name args : 0; }
#define FORWARD_VOID(name, params, args) \
    void name params { if (host.name) host.name args; }

FORWARD(uint64_t, ixexac, (uint16_t dbcur, void *handle, uint8_t *key), (dbcur, handle, key))
FORWARD(uint64_t, ixbest, (uint16_t dbcur, void *handle, uint8_t *key), (dbcur, handle, key))
FORWARD(uint64_t, ixstep, (uint16_t dbcur, void *handle, uint8_t *key, int16_t step), (dbcur, handle, key, step))
FORWARD(uint8_t *, sumin, (uint16_t dbcur, uint64_t pos, uint32_t bytes, uint8_t *buffer), (dbcur, pos, bytes, buffer))
FORWARD(void *, ixopen, (uint16_t dbcur, uint16_t filnum, uint16_t ixnum), (dbcur, filnum, ixnum))
FORWARD(uint16_t, get_thread_dbcur, (void), ())
FORWARD(uint8_t, GetPriv, (const char *userName, const char *password, void *modsPrivs), (userName, password, modsPrivs))
FORWARD(uint8_t *, get_pref, (intptr_t defaults, int16_t subfield, uint8_t *token, uint8_t *pref), (defaults, subfield, token, pref))
FORWARD(int32_t, web_list_shipto, (void *screenMMD), (screenMMD))
FORWARD(uint8_t *, incdoc, (uint8_t *docno), (docno))
FORWARD(uint16_t, DatabaseIsSeedCompany, (void), ())
FORWARD(uint16_t, PutModscreenCounter, (uint16_t dbcur, uint8_t *screenname, uint8_t *promptlabel, uint16_t subfield, uint8_t *valueID, uint8_t *value),
    (dbcur, screenname, promptlabel, subfield, valueID, value))
FORWARD(uint8_t *, GetModscreenCounter, (uint16_t dbcur, uint8_t *screenname, uint8_t *promptlabel, uint16_t subfield, uint8_t *valueID, uint8_t *value),
    (dbcur, screenname, promptlabel, subfield, valueID, value))
FORWARD(int8_t *, make_alphaname, (uint8_t *nameS), (nameS))
FORWARD_VOID(AddEnduserShipto, (void *screenMMD, uint16_t type, uint64_t *nameDMA, uint64_t arDMA), (screenMMD, type, nameDMA, arDMA))
FORWARD_VOID(LookupEnduserShipto, (void *screenMMD), (screenMMD))
FORWARD_VOID(get_lot_committedf, (uint64_t lotDMA, void *lotMMD, double *committed, double *expected, int8_t *tu,
        int8_t *howpak, int8_t *howpakArray, double *howpakQty, int8_t *expHowpakArray, double *expHowpakQty,
        double *rejected, double *nosale, uint8_t *expLocation),
    (lotDMA, lotMMD, committed, expected, tu, howpak, howpakArray, howpakQty, expHowpakArray, expHowpakQty, rejected, nosale, expLocation))
FORWARD(double, FromLotUOMf, (double *units, uint8_t *tum, double *cost, uint64_t lotDMA, void *lotMMD, uint8_t *howpak),
    (units, tum, cost, lotDMA, lotMMD, howpak))
FORWARD(int32_t, AddLotsToWebSalesorder, (uint64_t soDMA, void *resultsMMD), (soDMA, resultsMMD))
FORWARD(int32_t, dealer_create_salesorder2, (void *mmd), (mmd))
FORWARD(int32_t, dealer_get_salesorder, (void *mmd), (mmd))
FORWARD(int32_t, dealer_update_salesorder, (void *mmd), (mmd))
FORWARD(int32_t, dealer_finalize_salesorder, (uint64_t orderDMA, int32_t flag), (orderDMA, flag))
FORWARD(int32_t, dealer_void_salesorder, (void *mmd), (mmd))
FORWARD(int32_t, dealer_add_line_items, (void *mmd), (mmd))
FORWARD(int32_t, dealer_list_all, (void *mmd), (mmd))
FORWARD(int32_t, dealer_list_endusers, (void *mmd), (mmd))
FORWARD(int32_t, dealer_list_salesorders, (void *mmd), (mmd))
FORWARD_VOID(outprobe, (const char *message), (message))
