/*
 * Stand-in for ole32.dll, the Windows COM runtime, which this machine does not have. BridaTix20
 * registers its COM message filter through CoRegisterMessageFilter before anything else; this
 * keeps the filter it is given, hands back the one it kept before, and reports success, so the
 * program runs on. There is no COM here, so no call is ever filtered.
 */
typedef struct Unknown Unknown;
typedef struct UnknownVtbl
{
    long (*QueryInterface)(Unknown *self, const void *iid, void **object);
    unsigned long (*AddRef)(Unknown *self);
    unsigned long (*Release)(Unknown *self);
} UnknownVtbl;
struct Unknown
{
    const UnknownVtbl *vtbl;
};

static Unknown *current_filter;

long CoRegisterMessageFilter(Unknown *new_filter, Unknown **old_filter)
{
    if (new_filter)
        new_filter->vtbl->AddRef(new_filter);
    if (old_filter)
        *old_filter = current_filter;
    else if (current_filter)
        current_filter->vtbl->Release(current_filter);
    current_filter = new_filter;
    return 0; /* S_OK */
}
