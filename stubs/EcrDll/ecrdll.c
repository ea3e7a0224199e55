/* Stand-in for the Cardlink terminal library EcrDll.dll, which cannot be had here: the seven
   entry points that miCardlink imports, standing for the terminal itself. The init calls store
   the connection (host:port, or a serial port from COM1 up) and destroy clears it. sale10,
   refund10 and fullVoid10 read the request strings and fill the response buffers within their
   widths (the text each buffer holds: miCardlink pre-fills them with spaces): respCode "00" and
   values computed from the request for an amount above zero, "05" DECLINED otherwise, and
   nothing at all without a connection. Mono passes each `ref StringBuilder` as char**.
   The build compiles it with gcc into 3rdParty/libEcrDll.so; the dllmap entry of
   TorraRo.exe.config (src/App.config) maps the import name to it. */
#include <stdio.h>
#include <string.h>
#include <time.h>

static char connection[128];

static const char *text(char **s)
{
    return (s != NULL && *s != NULL) ? *s : "";
}

/* Writes value into the buffer, cut to the buffer's width; the rest keeps its padding. */
static void put(char **buffer, const char *value)
{
    size_t width, length;
    if (buffer == NULL || *buffer == NULL)
    {
        return;
    }
    width = strlen(*buffer);
    length = strlen(value);
    memcpy(*buffer, value, length < width ? length : width);
}

static unsigned long hash(const char *s)
{
    unsigned long h = 5381;
    while (*s)
    {
        h = h * 33 + (unsigned char)*s++;
    }
    return h;
}

/* The amount comes as text, e.g. "12.34". */
static int positive(const char *amount)
{
    if (*amount == '-')
    {
        return 0;
    }
    for (; *amount; amount++)
    {
        if (*amount >= '1' && *amount <= '9')
        {
            return 1;
        }
    }
    return 0;
}

/* Fills the fields that sale10, refund10 and fullVoid10 answer alike. refNum is the RRN a void
   names, NULL for a sale or refund. Returns 0 when there is no terminal to answer. */
static int answer(char **sessionId, char **msgCode, char **uniqueTxnId, char **amount, const char *refNum,
                  char **sessionIdResp, char **msgTypeResp, char **msgCodeResp, char **respCodeResp,
                  char **respMessageResp, char **cardTypeResp, char **accNumResp, char **refNumResp,
                  char **authCodeResp, char **batchNumResp, char **eftTidResp)
{
    char value[32];
    unsigned long h;
    time_t now;

    if (connection[0] == '\0')
    {
        return 0;
    }
    put(sessionIdResp, text(sessionId));
    put(msgTypeResp, "210");
    put(msgCodeResp, text(msgCode));
    snprintf(value, sizeof value, "%08lu", hash(connection) % 100000000UL);
    put(eftTidResp, value);
    if (!positive(text(amount)))
    {
        put(respCodeResp, "05");
        put(respMessageResp, "DECLINED");
        return 1;
    }
    h = hash(text(uniqueTxnId)) ^ hash(text(amount)) ^ hash(text(msgCode));
    put(respCodeResp, "00");
    put(respMessageResp, "APPROVED");
    put(cardTypeResp, "VISA");
    snprintf(value, sizeof value, "411111******%04lu", h % 10000UL);
    put(accNumResp, value);
    if (refNum != NULL)
    {
        put(refNumResp, refNum);
    }
    else
    {
        snprintf(value, sizeof value, "%06lu", (h / 10000UL) % 1000000UL);
        put(refNumResp, value);
    }
    snprintf(value, sizeof value, "%06lu", (hash(text(uniqueTxnId)) ^ hash(text(msgCode))) % 1000000UL);
    put(authCodeResp, value);
    /* One batch a day. */
    now = time(NULL);
    strftime(value, sizeof value, "%y%m%d", localtime(&now));
    put(batchNumResp, value);
    return 1;
}

void init10(char **host, int port, int flag)
{
    snprintf(connection, sizeof connection, "%s:%d", text(host), port);
}

void fullInit10(char **host, int port, int flag, char **logDir)
{
    init10(host, port, flag);
}

void comInit10(char **port, int speed, int parity, int stopBits, int byteSize, int flag, char **logDir)
{
    int number = 0;
    /* Serial ports are numbered from COM1: any other name opens nothing. */
    if (sscanf(text(port), "COM%d", &number) == 1 && number > 0)
    {
        snprintf(connection, sizeof connection, "%s", text(port));
    }
    else
    {
        connection[0] = '\0';
    }
}

void destroy(void)
{
    connection[0] = '\0';
}

int sale10(char **sessionId, char **msgType, char **msgCode, char **uniqueTxnId, char **amount, int amountLen,
           char **msgOpt, char **roomNumber, char **checkoutDate, char **agreementNum, char **agreementDate,
           char **organizationCode, char **tlvData, int tlvDataLen, char **go4moreProducts,
           char **sessionIdResp, char **msgTypeResp, char **msgCodeResp, char **respCodeResp, char **respMessageResp,
           char **cardTypeResp, char **accNumResp, char **refNumResp, char **authCodeResp, char **batchNumResp,
           char **amountResp, char **msgOptResp, char **tipAmountResp, char **foreignAmountResp,
           char **foreignCurrencyCodeResp, char **exchangeRateInclMarkupResp, char **dccMarkupPercentageResp,
           char **dccExchangeDateOfRatetResp, char **eftTidResp, char **tlvDataResp, char **go4moreProductsResp)
{
    if (!answer(sessionId, msgCode, uniqueTxnId, amount, NULL, sessionIdResp, msgTypeResp, msgCodeResp, respCodeResp,
                respMessageResp, cardTypeResp, accNumResp, refNumResp, authCodeResp, batchNumResp, eftTidResp))
    {
        return 0;
    }
    put(amountResp, text(amount));
    put(msgOptResp, text(msgOpt));
    return 1;
}

int refund10(char **sessionId, char **msgType, char **msgCode, char **uniqueTxnId, char **amount, int amountLen,
             char **msgOpt, char **roomNumber, char **checkoutDate, char **agreementNum, char **agreementDate,
             char **organizationCode, char **tlvData, int tlvDataLen, char **go4moreProducts,
             char **sessionIdResp, char **msgTypeResp, char **msgCodeResp, char **respCodeResp, char **respMessageResp,
             char **cardTypeResp, char **accNumResp, char **refNumResp, char **authCodeResp, char **batchNumResp,
             char **amountResp, char **msgOptResp, char **foreignAmountResp, char **foreignCurrencyCodeResp,
             char **exchangeRateInclMarkupResp, char **eftTidResp, char **tlvDataResp, char **go4moreProductsResp)
{
    if (!answer(sessionId, msgCode, uniqueTxnId, amount, NULL, sessionIdResp, msgTypeResp, msgCodeResp, respCodeResp,
                respMessageResp, cardTypeResp, accNumResp, refNumResp, authCodeResp, batchNumResp, eftTidResp))
    {
        return 0;
    }
    put(amountResp, text(amount));
    put(msgOptResp, text(msgOpt));
    return 1;
}

int fullVoid10(char **sessionId, char **msgType, char **msgCode, char **uniqueTxnId, char **amount, char **refNum,
               char **pan, char **expirationDate, char **cvv2cvc2, char **token, char **orgCategory, char **tlvData,
               char **sessionIdResp, char **msgTypeResp, char **msgCodeResp, char **respCodeResp,
               char **respMessageResp, char **cardTypeResp, char **accNumResp, char **refNumResp,
               char **authCodeResp, char **batchNumResp, char **eftTidResp, char **tokenResp, char **tlvDataResp)
{
    return answer(sessionId, msgCode, uniqueTxnId, amount, text(refNum), sessionIdResp, msgTypeResp, msgCodeResp,
                  respCodeResp, respMessageResp, cardTypeResp, accNumResp, refNumResp, authCodeResp, batchNumResp,
                  eftTidResp);
}
