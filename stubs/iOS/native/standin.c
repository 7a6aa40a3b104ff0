/* Stand-in for the iOS platform: the native entry points the program P/Invokes
   (libobjc, CoreGraphics, UIKit, SockPuppetGizmo, libSystem's asl_*), built by
   Xamarin.iOS.csproj. Classes, selectors and objects are the handles the managed
   stand-in hands out; it registers classes, methods and its callbacks here. */
#include <stdlib.h>

typedef struct method { void *cls, *sel, *imp; int meta; struct method *next; } method;
typedef struct klass { void *cls, *super; struct klass *next; } klass;
typedef struct assoc { void *obj, *key, *value; struct assoc *next; } assoc;

static method *methods;
static klass *classes;
static assoc *assocs;
static void *(*hierarchy) (void *plist, void *name, void *root);
static void *(*screen) (void);

void standin_init (void *h, void *s)
{
	hierarchy = h;
	screen = s;
}

void standin_add_class (void *cls, void *super)
{
	klass *k = malloc (sizeof (klass));
	k->cls = cls;
	k->super = super;
	k->next = classes;
	classes = k;
}

void standin_add_method (void *cls, void *sel, void *imp, int meta)
{
	method *m = malloc (sizeof (method));
	m->cls = cls;
	m->sel = sel;
	m->imp = imp;
	m->meta = meta;
	m->next = methods;
	methods = m;
}

static method *find (void *cls, void *sel, int meta)
{
	while (cls) {
		method *m;
		klass *k;
		for (m = methods; m; m = m->next)
			if (m->cls == cls && m->sel == sel && m->meta == meta)
				return m;
		for (k = classes; k && k->cls != cls; k = k->next)
			;
		cls = k ? k->super : NULL;
	}
	return NULL;
}

void *class_getInstanceMethod (void *cls, void *sel) { return find (cls, sel, 0); }
void *class_getClassMethod (void *cls, void *sel) { return find (cls, sel, 1); }
void *method_getImplementation (method *m) { return m ? m->imp : NULL; }

void *method_setImplementation (method *m, void *imp)
{
	void *old = m->imp;
	m->imp = imp;
	return old;
}

/* The managed registry keeps every object alive, so the policy changes nothing. */
void objc_setAssociatedObject (void *obj, void *key, void *value, long policy)
{
	assoc *a;
	for (a = assocs; a && (a->obj != obj || a->key != key); a = a->next)
		;
	if (!a) {
		a = malloc (sizeof (assoc));
		a->obj = obj;
		a->key = key;
		a->next = assocs;
		assocs = a;
	}
	a->value = value;
}

void *objc_getAssociatedObject (void *obj, void *key)
{
	assoc *a;
	for (a = assocs; a; a = a->next)
		if (a->obj == obj && a->key == key)
			return a->value;
	return NULL;
}

void *CGFontRetain (void *font) { return font; }
void *CGDataProviderRetain (void *provider) { return provider; }
void *_UICreateScreenUIImage (void) { return screen (); }

void *SPGenerateViewHierarchyFromPlist (void *plist, void *name, void *u1, void *root, void *u2, long variant)
{
	return hierarchy (plist, name, root);
}

/* The system log holds no messages. */
void *asl_new (unsigned type) { return NULL; }
void asl_set_query (void *query, const char *key, const char *value, unsigned op) { }
void *asl_search (void *client, void *query) { return NULL; }
const char *asl_get (void *msg, const char *key) { return NULL; }
void *aslresponse_next (void *response) { return NULL; }
void aslresponse_free (void *response) { }
void asl_free (void *msg) { }
