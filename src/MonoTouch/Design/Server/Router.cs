/*
 * Dispatches command requests to handlers looked up by the request's exact runtime type. Plain
 * handlers and session-bound handlers are kept in separate tables.
 */
using System;
using System.Collections.Generic;

namespace MonoTouch.Design.Server
{
	delegate CommandResponse Route (CommandRequest request);
	delegate CommandResponse SessionRoute (SessionCommandRequest request, SessionController controller);

	class Router
	{
		readonly Dictionary<Type, Route> routes;
		readonly Dictionary<Type, SessionRoute> sessionRoutes;

		public Router ()
		{
			this.routes = new Dictionary<Type, Route> ();
			this.sessionRoutes = new Dictionary<Type, SessionRoute> ();
		}

		Dictionary<Type, Route> Routes
			=> routes;

		Dictionary<Type, SessionRoute> SessionRoutes
			=> sessionRoutes;

		public void AddRoute<T> (Route route)
			where T : CommandRequest
		{
			// Registering the same type again replaces the earlier handler.
			Routes [typeof (T)] = route;
		}

		public void AddRoute<T> (SessionRoute route)
			where T : SessionCommandRequest
		{
			SessionRoutes [typeof (T)] = route;
		}

		public CommandResponse Route (CommandRequest request)
		{
			Route route;

			// The lookup uses the exact runtime type, so a subclass of a registered request type
			// finds no handler unless it is registered itself.
			if (Routes.TryGetValue (request.GetType (), out route))
				return route (request);

			// An unmatched type throws instead of returning a null response.
			throw new NotSupportedException (string.Format ("Did not know how to handle a CommandRequest of type {0}", request.GetType ()));
		}

		public CommandResponse Route (SessionCommandRequest request, SessionController controller)
		{
			SessionRoute route;

			// Only the session table is searched here, and the controller is passed through
			// unchanged to the handler.
			if (SessionRoutes.TryGetValue (request.GetType (), out route))
				return route (request, controller);

			throw new NotSupportedException (string.Format ("Did not how know to handle a SessionCommandRequest of type {0}", request.GetType ()));
		}
	}
}
